using System.Collections.Generic;
using static Match3.MapServerProgress;

public class LeaderboardCache {

	/// <summary>
	/// Starts empty. Keys are level ids.
	/// </summary>
	public LeaderboardCache() {
        this.Data = new Dictionary<string, LeaderboardEntryCache>();
	}
	
	public Dictionary<string, LeaderboardEntryCache> Data { get; set; } // Mapping from Level Id to leaderboard entry in that level
}
