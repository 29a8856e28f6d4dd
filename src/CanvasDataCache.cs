/*
 * Keeps friend data, friends' map progress and per-level leaderboards in memory for the IDataCache
 * interface, with nothing persisted. Every write except WriteScoreIntoOfflineLeaderboard is
 * skipped while Cheats.DisableOfflineDataCache is set. The refresh, update, dump and clear methods
 * do nothing.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class CanvasDataCache : IDataCache {

	private FriendDataCache _friendCache = new FriendDataCache();
    private FriendsMapProgressCache _friendsMapProgressCache = new FriendsMapProgressCache();
    private LeaderboardCache _leaderboardCache = new LeaderboardCache();

    public Dictionary<string, FacebookUserData> ReadFriendData { get { return _friendCache.Data; } }
    public List<Match3.MapServerProgress.Progress> ReadFriendMapProgress { get { return _friendsMapProgressCache.Data; } }
    public Dictionary<string, LeaderboardEntryCache> ReadLeaderboard { get { return _leaderboardCache.Data; } }
	
	public void WriteFriendData(Dictionary<string, FacebookUserData> data) {
		if (Cheats.DisableOfflineDataCache) return;
		_friendCache.Data = data;
	}
	
    public void WriteFriendMapProgress(List<Match3.MapServerProgress.Progress> data) {
        if (Cheats.DisableOfflineDataCache) return;
        _friendsMapProgressCache.Data = data;
    }
	
    public void WriteLeaderboard(Dictionary<string, LeaderboardEntryCache> data) {
        if (Cheats.DisableOfflineDataCache) return;
        _leaderboardCache.Data = data;
    }
    
    /// <summary>
    /// Replaces the level's whole entry with a new LeaderboardEntryCache holding scores; its expiry
    /// stays at DateTime.MinValue.
    /// </summary>
    public void WriteScoresForLevel(string level, List<Score> scores) {
        if (Cheats.DisableOfflineDataCache) return;

        var cache = new LeaderboardEntryCache();
        cache.Data = scores;

        if (ReadLeaderboard.ContainsKey(level)) {
            ReadLeaderboard[level] = cache;
        }
        else {
            ReadLeaderboard.Add(level, cache);
        }
    }
    
    /// <summary>
    /// Updates only levels that are already cached. The player's score is added if missing, or
    /// replaced if the new one is higher, and the list is then sorted high to low: [900, 500] with
    /// the player at 500 and a new 700 becomes [900, 700]. A lower or equal score changes nothing.
    /// </summary>
    public void WriteScoreIntoOfflineLeaderboard(string levelId, int score) {
        if (!ReadLeaderboard.ContainsKey(levelId)) return;

        var leaderboard = ReadLeaderboard[levelId].Data;
        var entry = leaderboard.FirstOrDefault(s => s.FacebookID == SingletonBehaviour<PlayerData>.Instance.FacebookUserId);
        if (entry == null) {
            entry = new Score(SingletonBehaviour<PlayerData>.Instance.FacebookUserId, score);
            leaderboard.Add(entry);
            leaderboard.Sort((a, b) => b.Value.CompareTo(a.Value));
        }
        else if (entry.Value < score)
        {
            leaderboard.Remove(entry);
            entry = new Score(SingletonBehaviour<PlayerData>.Instance.FacebookUserId, score);
            leaderboard.Add(entry);
            leaderboard.Sort((a, b) => b.Value.CompareTo(a.Value));
        }
    }
    
    public void UpdateCachedData() {
    }    
    
    public void RefreshData() {
    }
	
	public void DumpAllData() { }
	public void Clear() { }
}
