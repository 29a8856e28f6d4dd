/*
 * Holds the list of friends' map progress, which starts empty, and an expiry date that defaults to
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

public class FriendsMapProgressCache {

    public DateTime expiryDate = DateTime.MinValue;

    public FriendsMapProgressCache() {
        this.Data = new List<Match3.MapServerProgress.Progress>();
    }

    public List<Match3.MapServerProgress.Progress> Data { get; set; }
}
