using System.Collections.Generic;

/// <summary>
/// Loads moshlings and collection sets from tweak data, once each. Returns null (and logs) for a
/// name with no data.
/// </summary>
public static class MoshlingLoader
{
	private static readonly Dictionary<string, Moshling> _moshlings = new Dictionary<string, Moshling>();
	private static readonly Dictionary<string, MoshlingGroup> _groups = new Dictionary<string, MoshlingGroup>();

	public static Moshling LoadMoshling(string name)
	{
		Moshling moshling;
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		if (!_moshlings.TryGetValue(name, out moshling))
		{
			if (!TweakSystem.Instance.DataIsAvailableForObject(name, "Moshlings"))
			{
				UnityEngine.Debug.LogError("No data for moshling " + name);
				return null;
			}
			moshling = new Moshling(name);
			_moshlings[name] = moshling;
		}
		return moshling;
	}

	public static MoshlingGroup LoadMoshlingGroup(string groupId)
	{
		MoshlingGroup group;
		if (string.IsNullOrEmpty(groupId))
		{
			return null;
		}
		if (!_groups.TryGetValue(groupId, out group))
		{
			if (!TweakSystem.Instance.DataIsAvailableForObject(groupId, "MoshlingGroups"))
			{
				UnityEngine.Debug.LogWarning("No data for moshling group " + groupId);
				return null;
			}
			group = new MoshlingGroup(groupId);
			_groups[groupId] = group;
		}
		return group;
	}

	/// <summary>
	/// Forgets the loaded moshlings, e.g. after the tweak data is reloaded.
	/// </summary>
	public static void Clear()
	{
		_moshlings.Clear();
		_groups.Clear();
	}
}
