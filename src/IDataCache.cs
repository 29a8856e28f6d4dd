using System.Collections.Generic;

/// <summary>
/// The store behind DataCacheManager for friends, friends' map progress and leaderboards
/// (MobileDataCache keeps it in files, CanvasDataCache in memory).
/// </summary>
public interface IDataCache
{
	Dictionary<string, FacebookUserData> ReadFriendData { get; }
	List<Match3.MapServerProgress.Progress> ReadFriendMapProgress { get; }
	Dictionary<string, LeaderboardEntryCache> ReadLeaderboard { get; }

	void WriteFriendData(Dictionary<string, FacebookUserData> data);
	void WriteFriendMapProgress(List<Match3.MapServerProgress.Progress> data);
	void WriteLeaderboard(Dictionary<string, LeaderboardEntryCache> data);
	void WriteScoresForLevel(string level, List<Score> scores);
	void WriteScoreIntoOfflineLeaderboard(string levelId, int score);

	void UpdateCachedData();
	void RefreshData();
	void Clear();
	void DumpAllData();
}
