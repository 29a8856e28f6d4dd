/*
 * Singleton front end to the IDataCache that DataCacheFactory supplies. Awake creates the cache
 * before calling Ready, so dependents can use it, and every read and write is passed straight to
 * it. OnDestroy clears the cache and drops the reference, after which any call would hit a null
 * field.
 */
using System.Collections.Generic;

// External interface for accessing cached data

public class DataCacheManager : DependableSingleton<DataCacheManager> {

	IDataCache _dataCache;
	
	protected override void Awake() {
		base.Awake();
		// DataCacheFactory chooses the concrete cache type, so a different implementation is
		// selected there.
		_dataCache = DataCacheFactory.NewDataCache();
		Ready();
	}
	
	protected override void OnDestroy() {
		_dataCache.Clear();
		_dataCache = null;
		base.OnDestroy();
	}
	
    public void ReloadData() {
		_dataCache.RefreshData();
	}
	
	// Data access methods
	
	public Dictionary<string, FacebookUserData> FriendData { get { return _dataCache.ReadFriendData; } }
    public List<Match3.MapServerProgress.Progress> FriendsMapProgress { get { return _dataCache.ReadFriendMapProgress; } }
    public Dictionary<string, LeaderboardEntryCache> Leaderboard { get { return _dataCache.ReadLeaderboard; } }

	// Data update methods
    public void UpdateFriendsData(Dictionary<string, FacebookUserData> data) { _dataCache.WriteFriendData(data); }
    public void UpdateFriendsMapProgress(List<Match3.MapServerProgress.Progress> data) { _dataCache.WriteFriendMapProgress(data); }
    public void UpdateLeaderboard(Dictionary<string, LeaderboardEntryCache> data) { _dataCache.WriteLeaderboard(data); }
    
    public void UpdateScoresForLevel(string level, List<Score> scores) { _dataCache.WriteScoresForLevel(level, scores); }
    public void UpdateScoreInCachedLeaderboard(string levelId, int score) { _dataCache.WriteScoreIntoOfflineLeaderboard(levelId, score); }
    
    public void UpdateCachedData() {
		_dataCache.UpdateCachedData();
    }

    public void Clear() {
        _dataCache.Clear();
    }
}
