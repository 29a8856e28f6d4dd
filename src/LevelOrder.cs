using System.Collections.Generic;

/// <summary>
/// The order of the map's nodes, built by MapProgressController from the area data: each node's
/// previous and next node, whether it lies on the main path, and its index (main-path nodes are
/// numbered from 0 in play order; nodes of a side branch share the index of the main-path node
/// they branch from).
/// </summary>
public class LevelOrder
{
	public class LevelData
	{
		public string _LevelID = string.Empty;
		public string _PrevLevelID = string.Empty;
		public string _NextLevelID = string.Empty;
		public bool _IsMainPath;
		public int _Index;
	}

	private static LevelOrder _instance;

	public Dictionary<string, LevelData> _Levels = new Dictionary<string, LevelData>();

	private readonly Dictionary<int, string> _mainPathByIndex = new Dictionary<int, string>();

	public static LevelOrder Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new LevelOrder();
			}
			return _instance;
		}
	}

	public void Clear()
	{
		_Levels.Clear();
		_mainPathByIndex.Clear();
	}

	/// <summary>
	/// Called once _Levels is filled: indexes the main path.
	/// </summary>
	public void Initialised()
	{
		_mainPathByIndex.Clear();
		foreach (LevelData level in _Levels.Values)
		{
			if (level._IsMainPath)
			{
				_mainPathByIndex[level._Index] = level._LevelID;
			}
		}
	}

	public bool IsValidLevelId(string levelId)
	{
		return !string.IsNullOrEmpty(levelId) && _Levels.ContainsKey(levelId);
	}

	/// <summary>
	/// The node's index, or -1 for an unknown node.
	/// </summary>
	public int GetIndex(string levelId)
	{
		return IsValidLevelId(levelId) ? _Levels[levelId]._Index : -1;
	}

	public bool IsMainPath(string levelId)
	{
		return IsValidLevelId(levelId) && _Levels[levelId]._IsMainPath;
	}

	/// <summary>
	/// The main-path node at that index, or an empty string.
	/// </summary>
	public string GetMainLevelID(int index)
	{
		string levelId;
		return _mainPathByIndex.TryGetValue(index, out levelId) ? levelId : string.Empty;
	}

	/// <summary>
	/// The node after this one, or an empty string at the end or for an unknown node.
	/// </summary>
	public string GetNextLevelID(string levelId)
	{
		return IsValidLevelId(levelId) ? (_Levels[levelId]._NextLevelID ?? string.Empty) : string.Empty;
	}
}
