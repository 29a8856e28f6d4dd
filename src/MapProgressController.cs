/*
 * Tracks the player's place on a map of areas and levels. It loads area tweak data into lookup
 * tables, builds the global LevelOrder chain from that data, and answers completion, star and
 * moshling questions by combining it with PlayerData. Awake loads the area data, then builds the
 * level order from it, then waits for the first save load before asking the server for progress.
 * NewLastUncompletedLevelID only ever moves the player forward along LevelOrder indices.
 * Persistent state lives in static saveables that RegisterSaveSlots must create before any
 * accessor reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

[Dependency(typeof(PlayerData))]
[Dependency(typeof(LoginManager))]
public class MapProgressController : DependableSingleton<MapProgressController>, Saving.IRegistersSaveSlots
{
	/// <summary>
	/// Raised by NewLastUncompletedLevelID, and only when the player's last uncompleted level moves
	/// forward.
	/// </summary>
	public event Action OnNewCurrentLevel = () => {};
	
	private static Saving.ListSaveable<string> _seenUnlockedNodes;
	private static Saving.ListSaveable<string> _seenCompletedAreas;
	private static Saving.ListSaveable<string> _seenGameCompleteIslands;
	
	/// <summary>
	/// Maps each level or node ID to the name of the first area that lists it. LoadLevelAndAreaData
	/// fills it, including each area's end node.
	/// </summary>
	private Dictionary<string, string> _nodeAreaMap = new Dictionary<string, string>();
	private Dictionary<string, MapAreaData> _mapAreaToMapAreaData = new Dictionary<string, MapAreaData>();
	private AssetBundleReference			_previousMoshlingBundleReference;
	private List<AssetBundleReference>		_moshlingBundles = new List<AssetBundleReference>();

	private static Saving.DateTimeSaveable _lastTimeMapViewed;

	private List<MapServerProgress.Progress> _friendsProgress;
	
	private static Saving.StringSaveable _currentLevelIndex;

	#region Accessors
	public string CurrentLevelID
	{
		get { return (string) _currentLevelIndex.Value; }
		set { _currentLevelIndex.Value = value; }
	}

	public string CurrentMapArea
	{
		get
		{
			// Falls back to the last uncompleted level when the current level ID is empty or
			// unknown. If neither ID is mapped, the dictionary lookup throws.
			if (!_nodeAreaMap.ContainsKey(CurrentLevelID))
			{
				return _nodeAreaMap[SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted];
			}
			return _nodeAreaMap[CurrentLevelID];
		}
	}
	
	private AreaOrderData _areaOrderData;
	public AreaOrderData AreaOrderData
	{
		get { return _areaOrderData; }
	}
	
	public string GetNextArea(string areaName)
	{
		int areaIndex = _areaOrderData.AreaNames.IndexOf(areaName);
		
		// Returns empty when the area is last in order or its index has reached the highest
		// unlocked area. For example, with HighestUnlockedMapArea 2, area index 2 gives empty,
		// while index 1 gives the area at index 2.
		if (areaIndex >= _areaOrderData.AreaNames.Count - 1 || areaIndex >= FeatureUnlockManager.Instance.HighestUnlockedMapArea)
		{
			return string.Empty;
		}
		
		return _areaOrderData.AreaNames[areaIndex+1];
	}
	
	public string GetMapAreaForLevel(string levelID)
	{
		if (_nodeAreaMap.ContainsKey(levelID))
		{
			return _nodeAreaMap[levelID];
		}
		
		return null;
	}
	
	public string GetMapAreaForMoshling(string moshling)
	{
		List<string> areaNames = _areaOrderData.AreaNames;
		
		// Areas are searched in order, so a moshling listed in several areas reports the first
		// one. GetMapAreaData throws if any ordered area was not loaded.
		foreach (string areaName in areaNames)
		{
			MapAreaData mapAreaData = GetMapAreaData(areaName);
			if (mapAreaData.GetMoshlingsInArea().Contains(moshling))
			{
				return areaName;
			}
		}
		
		return string.Empty;
	}
	
	public MapAreaData GetMapAreaData(string mapAreaName)
	{
		if (!_mapAreaToMapAreaData.ContainsKey(mapAreaName))
		{
			throw new InvalidOperationException(string.Format("Trying to get map area data for {0}, which is not loaded", mapAreaName));
		}
		
		return _mapAreaToMapAreaData[mapAreaName];
	}
	
	public int NumberOfLevelsContainingMoshlingsComplete()
	{
		// A level counts as completed here when its score is above zero. Of those, only levels
		// whose area preloads a moshling are counted.
		List<string> completedLevels = SingletonBehaviour<PlayerData>.Instance.LevelScores.Where(element => element.Value > 0).Select(element => element.Key).ToList();
		return completedLevels.Where(levelID => LevelHasMoshling(levelID)).Count();
	}
	
	private bool LevelHasMoshling(string levelID)
	{
		string mapArea = GetMapAreaForLevel(levelID);
		
		if (mapArea == null)
		{
			return false;
		}
		
		MapAreaData mapAreaData = GetMapAreaData(mapArea);
		
		// An empty preload moshling name means the level carries no moshling.
		return mapAreaData.GetPreLoadMoshlingForLevelID(levelID) != string.Empty;
	}
	
	public bool HasCompletedAllLevelsForMoshlingCollectionSet(int collectionSet)
	{
		List<string> areaNames = _areaOrderData.AreaNames;
		
		foreach (string areaName in areaNames)
		{
			MapAreaData mapAreaData = GetMapAreaData(areaName);
			
			List<string> moshlings = mapAreaData.GetMoshlingsInCollectionSet( collectionSet );
			
			foreach (string moshlingName in moshlings)
			{
				// Returns false at the first moshling of the set that has no completed level,
				// checked across all areas. A set with no moshlings at all gives true.
				if (!HasCompletedLevelContainingMoshling(moshlingName))
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	public bool HasCompletedLevelContainingMoshling(string moshlingName)
	{
		List<string> areaNames = _areaOrderData.AreaNames;
		string levelID = string.Empty;
		
		foreach (string areaName in areaNames)
		{
			MapAreaData mapAreaData = GetMapAreaData(areaName);

			// An empty level ID means this area does not hold the moshling. The first area whose
			// level for it is completed gives true.
			levelID = mapAreaData.GetPreLoadLevelIDForMoshling(moshlingName);

			if (levelID != string.Empty && SingletonBehaviour<PlayerData>.Instance.LevelCompleted(levelID))
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void GetAreaStarData(string areaName, out int starCount, out int maxStars)
	{
		List<string> levelIDs = GetMapAreaData(areaName).LevelIDs;
		
		starCount = 0;
		maxStars = 0;
		
		foreach (string levelID in levelIDs)
		{
			// Each level is worth three stars whether or not it has a record. For example, four
			// levels with 3 and 2 stars recorded give starCount 5 and maxStars 12.
			maxStars = maxStars + 3;
			if (SingletonBehaviour<PlayerData>.Instance.LevelStars.ContainsKey(levelID))
			{
				starCount = starCount + SingletonBehaviour<PlayerData>.Instance.LevelStars[levelID];
			}
		}
	}

	private string _currentlyShownMapArea;
	public string CurrentlyShownMapArea
	{
		// A null or empty override falls back to the area of the current level.
		get { return string.IsNullOrEmpty(_currentlyShownMapArea) ? CurrentMapArea : _currentlyShownMapArea; }
		set { _currentlyShownMapArea = value; }
	}

	public List<MapServerProgress.Progress> FriendsProgress
	{
		get { return _friendsProgress; }
	}

	public List<int> GetMapAreaMoshlingCollectionSets(string areaName)
	{
		List<int> collectionSets = new List<int>();

		List<string> levels = _mapAreaToMapAreaData[areaName].LevelIDs;

		foreach (string levelId in levels)
		{
			// Each level with a moshling reward loads that moshling to read its collection set.
			// Sets are kept once each in first-seen order, so rewards in sets 1, 2, 1 give [1, 2].
			LevelNode node = LevelDescriptionUtils.ConstructCorrectLevelDescription(levelId);
	        LevelDescription levelDescriptor = (LevelDescription)node;
			if (!string.IsNullOrEmpty(levelDescriptor.MoshlingReward))
			{
				Moshling moshling = MoshlingLoader.LoadMoshling(levelDescriptor.MoshlingReward);
				
				int collectionSet = moshling.CollectionSet;
				
				if (!collectionSets.Contains(collectionSet))
				{
					collectionSets.Add(collectionSet);
				}
			}

		}

		return collectionSets;
	}

	public bool AreaIsCompleted(string areaName)
	{
		List<string> levels = _mapAreaToMapAreaData[areaName].LevelIDs;
		string endNode = _mapAreaToMapAreaData[areaName].EndNode;
		foreach (string levelId in levels)
		{
			bool levelShouldBeCompleted = false;
			int levelIDAsInt;
			// Only levels whose IDs parse as integers must be completed. Other IDs in the area are
			// skipped, but the end node is always checked below.
			if (int.TryParse(levelId, out levelIDAsInt))
			{
				levelShouldBeCompleted = true;
			}

			if (levelShouldBeCompleted && !SingletonBehaviour<PlayerData>.Instance.LevelCompleted(levelId))
			{
				Debug.LogWarning(string.Format("{0} is not completed because of  {1}", areaName, levelId));
				return false;
			}
		}

		if (!SingletonBehaviour<PlayerData>.Instance.LevelCompleted(endNode))
		{
			Debug.LogWarning(string.Format("{0} is not completed because of  {1}", areaName, endNode));
			return false;
		}

		return true;
	}

	public bool AreaHasBeenPlayed(string areaName)
	{
		if (!_mapAreaToMapAreaData.ContainsKey(areaName))
		{
			return false;
		}

		MapAreaData mapAreaData = _mapAreaToMapAreaData[areaName];
		
		// An area counts as played if it holds the last uncompleted level attempted or any
		// completed level. Unknown areas give false.
		if (mapAreaData.LevelIDs.Contains(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted))
		{	//Current area contains the last uncompleted level played
			return true;
		}
		
		return mapAreaData.LevelIDs.Any(levelID => SingletonBehaviour<PlayerData>.Instance.LevelCompleted(levelID));
	}

	public bool HasAccessToWorldMap
	{
		// World map access depends on the area named Area1 being completed.
		get { return AreaIsCompleted("Area1"); }
	}

	public DateTime LastTimeMapViewed
	{
		get { return _lastTimeMapViewed != null ? _lastTimeMapViewed.DateTimeValue : DateTime.MinValue; }
		set
		{
			// The stored time is TimeManager.Now rather than the assigned value, and each set
			// commits the save.
			_lastTimeMapViewed.DateTimeValue = TimeManager.Now;
			SaveManager.Instance.Commit();
		}
	}

	public List<string> SeenUnlockedNodes
	{
		get { return (List<string>) _seenUnlockedNodes.Value; }
		set { _seenUnlockedNodes.Value = value; }
	}

	public List<string> SeenCompletedAreas
	{
		get { return (List<string>) _seenCompletedAreas.Value; }
		set { _seenCompletedAreas.Value = value; }
	}

    public string IslandToUnlock
    {
        get;
        private set;
    }

    public List<string> SeenGameCompleteIslands
    {
        get { return (List<string>) _seenGameCompleteIslands.Value; }
        set { _seenGameCompleteIslands.Value = value; }
    }
	#endregion

	#region Saving functions
	/// <summary>
	/// Static, so the slots exist before any instance does. The accessors read the Value of these
	/// slots, so they throw until this has run. Defaults are an empty string, DateTime.MinValue and
	/// empty lists.
	/// </summary>
	public static void RegisterSaveSlots()
	{
	    _currentLevelIndex = SaveManager.Instance.Save.RegisterBlobAllPlatforms("CurrentMapLevelIndex", new Saving.StringSaveable(string.Empty));
		_lastTimeMapViewed = SaveManager.Instance.Save.RegisterBlobAllPlatforms("LastTimeMapViewed", new Saving.DateTimeSaveable(DateTime.MinValue));
		_seenUnlockedNodes = SaveManager.Instance.Save.RegisterBlobAllPlatforms("SeenUnlockedNodes", new Saving.ListSaveable<string>(new List<string>()));
		_seenCompletedAreas = SaveManager.Instance.Save.RegisterBlobAllPlatforms("SeenCompletedAreas", new Saving.ListSaveable<string>(new List<string>()));
		_seenGameCompleteIslands = SaveManager.Instance.Save.RegisterBlobAllPlatforms("SeenGameCompleteIslands", new Saving.ListSaveable<string>(new List<string>()));
	}
	#endregion
	
	#region Unity Callbacks
	protected override void Awake()
	{
		base.Awake();

		FriendStatusRefresh.AddFriendProgressUpdateListener(FriendProgressUpdated);

		// Area data must be loaded first because InitialiseLevelOrder reads it through
		// GetMapAreaData.
		LoadLevelAndAreaData();
		InitialiseLevelOrder();

		// Server progress is requested only after the first save load, so that
		// NewLastUncompletedLevelID compares against the saved last uncompleted level.
		SaveManager.Instance.WaitForFirstLoad(Initialise);

	    Ready();
	}
	#endregion
	
	#region Class methods
	private void Initialise()
	{
		if (LoginManager.Instance.IsLoggedIn)
		{
			// If already logged in at load time, progress is fetched now. The login handler below
			// covers later logins, and logout clears friend progress.
			MapServerProgress.Instance.GetMapProgressOnServer(NewLastUncompletedLevelID);
		}
		
		LoginManager.Instance.OnLoginSuccess += () =>
		{
			MapServerProgress.Instance.GetMapProgressOnServer(NewLastUncompletedLevelID);
		};
		
		LoginManager.Instance.OnLogout += () =>
		{
			_friendsProgress.Clear();
		};
	}
	
	private void LoadLevelAndAreaData()
	{
		_areaOrderData = new AreaOrderData();
		// Each tweak entry of type MapAreaData becomes one area. A duplicate area name throws on
		// Add, while a level listed by two areas stays with the first.
		List<string> mapAreaData = TweakSystem.Instance.TweakTypeMap["MapAreaData"];
		foreach (string mapArea in mapAreaData)
		{
			MapAreaData mapAreaTweak = new MapAreaData(mapArea);
			_mapAreaToMapAreaData.Add(mapArea, mapAreaTweak);
			foreach (string levelId in mapAreaTweak.LevelIDs)
			{
				if (!_nodeAreaMap.ContainsKey(levelId))
				{
					_nodeAreaMap.Add(levelId, mapArea);
				}
			}
			if (!_nodeAreaMap.ContainsKey(mapAreaTweak.EndNode))
			{
				_nodeAreaMap.Add(mapAreaTweak.EndNode, mapArea);
			}
		}
	}
	
	private void InitialiseLevelOrder()
	{
		LevelOrder.Instance.Clear();
		
		List<string> areaNames = _areaOrderData.AreaNames;
		Dictionary<string, LevelOrder.LevelData > _Levels = LevelOrder.Instance._Levels;
		// Holds the end node of the previous area, so an area's first nodes, which have no
		// previous level of their own, link back to it. After the loop it holds the last area's
		// end node.
		string lastOriginalPrevLevel = string.Empty;

		foreach (string area in areaNames)
		{
			MapAreaData mapAreaData  = GetMapAreaData(area);
			
			IEnumerable<string> nodeIds = mapAreaData.AllNodes;
			
			foreach (string nodeId in nodeIds)
			{
				LevelOrder.LevelData newLevel = new LevelOrder.LevelData();
				newLevel._LevelID = nodeId;
				newLevel._PrevLevelID = mapAreaData.GetPreLoadPreviousLevelForLevelID(nodeId);
				_Levels[nodeId] = newLevel;

				
				if (newLevel._PrevLevelID == string.Empty)
				{
					// there was no prev level we are at the start of the area 
					newLevel._PrevLevelID = lastOriginalPrevLevel;
				}
				
			}
			
			lastOriginalPrevLevel = mapAreaData.EndNode;
		}
		
		string prevLevel = string.Empty;

		int count = -1;
		// Walks back from the final end node along previous links, marking the main path, setting
		// each node's next to the one walked before and counting up from 0. For example, chain A,
		// B, C gives C 0, B 1, A 2 with count 2. Every node on this chain must be in _Levels, or
		// the lookup throws.
		while (lastOriginalPrevLevel != string.Empty)
		{
			// end of the main chain first so work backwards
			LevelOrder.LevelData currentLevel = _Levels[lastOriginalPrevLevel];
			currentLevel._IsMainPath = true;
			currentLevel._NextLevelID = prevLevel;
			currentLevel._Index = ++count;
			prevLevel = lastOriginalPrevLevel;
			lastOriginalPrevLevel = currentLevel._PrevLevelID;
		}
		
		List< LevelOrder.LevelData > needFlipping = new List<LevelOrder.LevelData>();
		
		foreach (LevelOrder.LevelData level in _Levels.Values)
		{
			// Main-path indices are flipped so the chain counts from its start: with count 2, A
			// becomes 0 and C becomes 2.
			if (level._IsMainPath)
			{
				// flip idx
				level._Index = count - level._Index;
				continue;
			}
			
			// Every side node needs a previous level present in _Levels, or this lookup throws. A
			// side node hanging off the main path takes that node's index as it stands at this
			// point in the loop and is queued. Deeper side nodes make their previous node point
			// forward to them, so the branch can be walked.
			LevelOrder.LevelData prev = _Levels[level._PrevLevelID];
			
			if (prev._IsMainPath)
			{
				level._Index = prev._Index;
				needFlipping.Add(level);
				
			}
			else
			{
				// set next of prev to level
				prev._NextLevelID = level._LevelID;
				
			}
		}
		
		foreach (LevelOrder.LevelData level in needFlipping)
		{
			// Copies the branch root's index down its chain of next links, so the whole branch
			// shares one index. For example, X off B followed by Y gives Y the index of B too.
			string current =  level._NextLevelID;
			while (current != string.Empty)
			{
				LevelOrder.LevelData nextLevel = _Levels[current];
				nextLevel._Index = level._Index;
				current = nextLevel._NextLevelID;
			}
		}
		
		LevelOrder.Instance.Initialised();
	}
	
	private void FriendProgressUpdated(List<MapServerProgress.Progress> friendsProgress)
	{
	    // Drops the local player's own entry from the friends' list.
	    _friendsProgress = friendsProgress.Where(progress => progress.FacebookID != SingletonBehaviour<PlayerData>.Instance.FacebookUserId).ToList();
	}
	
	public MapServerProgress.Progress GetFriendForPassingDialog( string levelId )
	{
		if (SingletonBehaviour<PlayerData>.Instance == null)
		{
			return null;
		}
		
		if (!BackendServices.Instance.IsLoggedIn)
		{
			return null;
		}
		
		
		MapServerProgress.Progress lastPassedFriend = null;
		// Keeps the last friend in list order whose progress is at this level.
		foreach (MapServerProgress.Progress progress in _friendsProgress)
		{
			if (progress.Value == levelId)
			{
				lastPassedFriend = progress;
			}
		}

		if (lastPassedFriend == null)
		{
			return null;
		}
		
		// A friend is returned only once their data is in the friend cache.
		if (!DataCacheManager.Instance.FriendData.ContainsKey(lastPassedFriend.FacebookID))
		{
			// we need the cache first
			return null;
		}
		
		return lastPassedFriend;
	}

	public void NewLastUncompletedLevelID(string levelID)
	{
		//As we have some outdated server map progress, just ignore any levels that do not exist.
		if (!LevelOrder.Instance.IsValidLevelId(levelID))
		{
			return;
		}
		
		var levelOrder = LevelOrder.Instance;
		
		int levelIDOrder = levelOrder.GetIndex(levelID);
		int lastUncompletedLevelOrder = 0;

		// A stored level that is not in LevelOrder counts as index 0. For example, with a stored
		// index of 5, a server index of 7 replaces it and raises OnNewCurrentLevel, while a server
		// index of 3, or an equal index, is ignored.
		if (levelOrder.IsValidLevelId(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted))
		{
			lastUncompletedLevelOrder = levelOrder.GetIndex(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted);
		}
		
		//Only overwrite the last uncompleted if it is further on in progress than our current uncompleted.
		if (levelIDOrder > lastUncompletedLevelOrder)
		{
			SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted = levelID;
			OnNewCurrentLevel();
		}
	}

	public void AreaCompleted(string areaName)
	{
	    SeenCompletedAreas.Add(areaName);

		// With a next area, its first level becomes both the last uncompleted and the current
		// level and is sent to the server. With none, only the seen list changes. Both paths
		// commit the save.
		string nextArea = GetNextArea(areaName);
		if (nextArea != string.Empty)
		{
		    IslandToUnlock = nextArea;
			string firstLevelInArea = _mapAreaToMapAreaData[nextArea].FirstLevel;
			SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted = firstLevelInArea;
			MapServerProgress.Instance.UpdateMapProgressOnServer(firstLevelInArea);
			CurrentLevelID = firstLevelInArea;
		}

		SaveManager.Instance.Commit();
	}

    public void IslandUnlockPlayed()
    {
        IslandToUnlock = null;
    }

	public void CacheCurrentAreasMoshlingBundle()
	{
		if (AssetBundleManager.UsingAssetBundles)
		{
			// Disposes the bundle references held for the previous area before loading the current
			// area's.
			foreach( var bundleRef in _moshlingBundles )
			{
				bundleRef.Dispose();
			}
			
			_moshlingBundles.Clear();
			
			LoadAreaMoshlingBundles(CurrentMapArea);
		}
	}
	
	public void LoadAreaMoshlingBundles(string areaName)
	{
		if (AssetBundleManager.UsingAssetBundles)
		{
			List<string> mapAreaData = TweakSystem.Instance.TweakTypeMap["MapAreaData"];
			foreach (string mapArea in mapAreaData)
			{
				// Each tweak entry is rebuilt here and only the one named areaName is used. One
				// bundle reference named Moshling_ plus the moshling name is created per moshling
				// and appended to _moshlingBundles, which this method does not clear.
				MapAreaData mapAreaTweak = new MapAreaData(mapArea);
				if (areaName == mapArea)
				{
					List<string> moshlings = mapAreaTweak.GetMoshlingsInArea();
					if (moshlings.Count == 0)
						continue;

					foreach (var moshling in moshlings)
					{
						AssetBundleReference bundleReference = new AssetBundleReference (string.Format("Moshling_{0}", moshling));
						_moshlingBundles.Add ( bundleReference );
					}
				}
			}
		}
	}
	#endregion
}
