using System;
using System.Collections.Generic;


public class LeaderboardEntryCache {

	public DateTime _expiryDate = DateTime.MinValue; // If in the future then this is still valid data

	/// <summary>
	/// Starts empty. With an expiry of MinValue, a new entry already counts as out of date.
	/// </summary>
	public LeaderboardEntryCache() {
        this.Data = new List<Score>();
	}
	
	public List<Score> Data { get; set; } // A list of every friends score
}
