/*
 * Holds friend user data keyed by string; the dictionary starts empty.
 */
using System.Collections.Generic;

public class FriendDataCache {

    public FriendDataCache() {
        this.Data = new Dictionary<string, FacebookUserData>();
    }

    public Dictionary<string, FacebookUserData> Data { get; set; }
}
