/*
 * Keeps offline copies of friend data, friends' map progress and per-level leaderboard scores for
 * the signed-in user. Each write replaces the in-memory data and serialises it with JsonFx to a
 * text file in a profile folder named by the Facebook ID under the persistent data path.
 * RefreshData loads those files back and clears any cache whose file is missing. UpdateCachedData
 * does its work once per instance: it requests scores for upcoming levels and refreshes at most
 * one expired item. When Cheats.DisableOfflineDataCache is set, most methods return early.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class MobileDataCache : IDataCache
{
    /// <summary>
    /// How many levels UpdateCachedData steps through past the next one when requesting scores.
    /// </summary>
    private int LevelsToPullAhead = 10;

    private FriendDataCache _friendCache = new FriendDataCache();
    private FriendsMapProgressCache _friendsMapProgressCache = new FriendsMapProgressCache();
    private LeaderboardCache _leaderboardCache = new LeaderboardCache();

    /// <summary>
    /// Set by the first UpdateCachedData; later calls on this instance return at once.
    /// </summary>
    private bool levelsCachedThisSession = false;

    public MobileDataCache()
    {

    }

    public Dictionary<string, FacebookUserData> ReadFriendData
    {
        get
        {
            return _friendCache.Data;
        }
    }
    public List<Match3.MapServerProgress.Progress> ReadFriendMapProgress
    {
        get
        {
            return _friendsMapProgressCache.Data;
        }
    }
    /// <summary>
    /// Returns the live dictionary, so the writes below change the cache in place.
    /// </summary>
    public Dictionary<string, LeaderboardEntryCache> ReadLeaderboard
    {
        get
        {
            return _leaderboardCache.Data;
        }
    }

    public void WriteFriendData(Dictionary<string, FacebookUserData> data)
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        _friendCache.Data = data;
        DumpFriendData();
    }
    /// <summary>
    /// Progress expires three days after this local-time write, and UpdateCachedData refetches it
    /// once that date has passed.
    /// </summary>
    public void WriteFriendMapProgress(List<Match3.MapServerProgress.Progress> data)
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        _friendsMapProgressCache.Data = data;
        _friendsMapProgressCache.expiryDate = DateTime.Now.AddDays(3);

        DumpFriendsProgress();
    }
    public void WriteLeaderboard(Dictionary<string, LeaderboardEntryCache> data)
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        _leaderboardCache.Data = data;
        DumpLeaderboardData();
    }

    /// <summary>
    /// Replaces or adds the level's entry and gives it a three-day expiry. It then rewrites all
    /// three files, not only the leaderboard.
    /// </summary>
    public void WriteScoresForLevel(string level, List<Score> scores)
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        LeaderboardEntryCache entry = new LeaderboardEntryCache();
        entry.Data = scores;
        if (ReadLeaderboard.ContainsKey(level))
        {
            ReadLeaderboard[level] = entry;
        }
        else
        {
            ReadLeaderboard.Add(level, entry);
        }
        ReadLeaderboard[level]._expiryDate = DateTime.Now.AddDays(3);
        DumpAllData();
    }

    /// <summary>
    /// Only touches levels already cached. It records the player's score if they have none or if
    /// the new one is higher, then re-sorts by descending value. Example: cached [900, 500] with
    /// the player on 500 and a new 700 gives [900, 700]; a new 400 changes nothing and writes no
    /// file. The cheat flag is checked only inside the dump.
    /// </summary>
    public void WriteScoreIntoOfflineLeaderboard(string levelId, int score)
    {
        if (!ReadLeaderboard.ContainsKey(levelId))
        {
            return;
        }

        List<Score> leaderboardData = ReadLeaderboard[levelId].Data;
        Score ourScore = leaderboardData.FirstOrDefault(s => s.FacebookID == PlayerData.Instance.FacebookUserId);
        if (ourScore == null)
        {
            ourScore = new Score(PlayerData.Instance.FacebookUserId , score);
            leaderboardData.Add(ourScore);
            leaderboardData.Sort((Score a, Score b) =>
                {
                    return b.Value.CompareTo(a.Value);
                });
            DumpLeaderboardData();
        }
        else if (ourScore.Value < score)
        {
            leaderboardData.Remove(ourScore);
            ourScore = new Score(PlayerData.Instance.FacebookUserId , score);
            leaderboardData.Add(ourScore);
            leaderboardData.Sort((Score a, Score b) =>
                {
                    return b.Value.CompareTo(a.Value);
                });
            DumpLeaderboardData();
        }
    }

    /// <summary>
    /// Throws without a Facebook ID. DumpAllData checks for one first; the single dump methods and
    /// RefreshData do not.
    /// </summary>
    private string DumpedDirectory
    {
        get
        {
            if (!PlayerData.Instance.HasFacebookUserId)
                throw new InvalidOperationException("Trying to access OfflineDataCache without having a Facebook ID");

            return string.Format("{0}/profile_{1}", Application.persistentDataPath, PlayerData.Instance.FacebookUserId);
        }
    }

    private string DumpedFriendsDataPath
    {
        get
        {
            return string.Format("{0}/friendsData.txt", DumpedDirectory);
        }
    }

    private string DumpedFriendsProgressDataPath
    {
        get
        {
            return string.Format("{0}/friendProgress.txt", DumpedDirectory);
        }
    }

    private string DumpedLeaderboardDataPath
    {
        get
        {
            return string.Format("{0}/leaderboards.txt", DumpedDirectory);
        }
    }

    public void DumpAllData()
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        if (!PlayerData.Instance.HasFacebookUserId)
            return;

        DumpFriendData();
        DumpFriendsProgress();
        DumpLeaderboardData();
    }

    private void DumpFriendsProgress()
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        if (ReadFriendMapProgress != null)
        {

            StringBuilder builder = new StringBuilder();
            JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(builder);
            writer.Write((object)ReadFriendMapProgress);
            string json = builder.ToString();

            DumpJSON(json, DumpedFriendsProgressDataPath);
        }
    }

    /// <summary>
    /// Only Name and UserID are kept for each friend; other FacebookUserData fields are not
    /// written.
    /// </summary>
    private void DumpFriendData()
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        List<FacebookSerialisedFriendData> serialisableData = new List<FacebookSerialisedFriendData>();
        foreach (FacebookUserData friendData in ReadFriendData.Values)
        {
            FacebookSerialisedFriendData serialisableFriendData = new FacebookSerialisedFriendData();
            serialisableFriendData.Name = friendData.Name;
            serialisableFriendData.UserID = friendData.UserID;

            serialisableData.Add(serialisableFriendData);
        }

        if (serialisableData != null)
        {

            StringBuilder builder = new StringBuilder();
            JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(builder);
            writer.Write((object)serialisableData);
            string json = builder.ToString();

            DumpJSON(json, DumpedFriendsDataPath);
        }
    }
    private void DumpLeaderboardData()
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        if (ReadLeaderboard != null)
        {

            StringBuilder builder = new StringBuilder();
            JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(builder);
            writer.Write((object)ReadLeaderboard);
            string json = builder.ToString();

            DumpJSON(json, DumpedLeaderboardDataPath);
        }
    }

    public void RefreshData()
    {
        if (Cheats.DisableOfflineDataCache)
            return;

        // Path.GetDirectoryName of the profile folder is the persistent data path itself, so this
        // tests that folder; if it is absent, every cache is emptied.
        if (!Directory.Exists(Path.GetDirectoryName(DumpedDirectory)))
        {
            Clear();
            return;
        }

        if (File.Exists(DumpedFriendsDataPath))
        {
            Dictionary<string, FacebookUserData> data = new Dictionary<string, FacebookUserData>();
            string friendsData = FileSystemUtils.ReadAllText(DumpedFriendsDataPath);
            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(friendsData);
            FacebookSerialisedFriendData[] deserialised = (FacebookSerialisedFriendData[])reader.Deserialize(typeof(List<FacebookSerialisedFriendData>));

            foreach (FacebookSerialisedFriendData sData in deserialised)
            {
                FacebookUserData fullFriendData = new FacebookUserData(sData);
                // Dictionary.Add throws on a repeated UserID. That ends RefreshData before
                // _friendCache.Data or the later caches are replaced.
                data.Add(fullFriendData.UserID, fullFriendData);
            }

            _friendCache.Data = data;
        }
        else
        {
            // A missing file empties the existing cache in place rather than replacing it.
            _friendCache.Data.Clear();
        }

        if (File.Exists(DumpedFriendsProgressDataPath))
        {
            string friendsProgressSna = FileSystemUtils.ReadAllText(DumpedFriendsProgressDataPath);
            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(friendsProgressSna);
            Match3.MapServerProgress.Progress[] deserialisedProgress = (Match3.MapServerProgress.Progress[])reader.Deserialize(typeof(List<Match3.MapServerProgress.Progress>));

            _friendsMapProgressCache.Data = deserialisedProgress.ToList();
        }
        else
        {
            _friendsMapProgressCache.Data.Clear();
        }

        if (File.Exists(DumpedLeaderboardDataPath))
        {
            string leaderboardSna = FileSystemUtils.ReadAllText(DumpedLeaderboardDataPath);
            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(leaderboardSna);
            Dictionary<string, LeaderboardEntryCache> deserialisedLeaderboard = (Dictionary<string, LeaderboardEntryCache>)reader.Deserialize(typeof(Dictionary<string, LeaderboardEntryCache>));

            _leaderboardCache.Data = deserialisedLeaderboard;
        }
        else
        {
            _leaderboardCache.Data.Clear();
        }
    }

    /// <summary>
    /// Prefetches scores for upcoming main-path levels. It then refreshes either the friends'
    /// progress, if that has expired, or the first expired leaderboard entry.
    /// </summary>
    public void UpdateCachedData()
    {
        if (Cheats.DisableOfflineDataCache || levelsCachedThisSession)
            return;

        int currentLevel = PlayerData.Instance.HighestCompletedMainPathLevelIndex;
        string currentLevelID = LevelOrder.Instance.GetMainLevelID(currentLevel);
        if (!string.IsNullOrEmpty(currentLevelID))
        {
            // Starts from the level after the highest completed one, and the loop advances before
            // each request, so levels two to eleven steps ahead are requested. Example: with the
            // highest completed level at position 5, positions 7 to 16 are requested.
            string nextLevelID = LevelOrder.Instance.GetNextLevelID(currentLevelID);
            for (int i = 0; i < LevelsToPullAhead; i++)
            {
                nextLevelID = LevelOrder.Instance.GetNextLevelID(nextLevelID);
                // Empty IDs and IDs containing "EndArea" are skipped but still count toward the
                // ten steps.
                if (nextLevelID != string.Empty && !nextLevelID.Contains("EndArea"))
                {
                    // Both callbacks are empty, so nothing from the replies is stored here.
                    ScoreUtils.RequestHighScoresForLevel(nextLevelID, (List<Score> allScores) =>
                    {
                    }, (ServiceReturnError error) =>
                    {
                    });
                }
            }
        }

        // Set even when no level ID was found, so the prefetch is not retried on this instance.
        levelsCachedThisSession = true;

        // Expired progress takes priority. Leaderboard expiry is not checked on that call, and
        // because levelsCachedThisSession is already set, it is not checked later on this instance
        // either.
        if (DateTime.Now > _friendsMapProgressCache.expiryDate)
        {
            SelfInstantiatingSingleton<Match3.MapServerProgress>.Instance.GetFriendsProgress(null, true);
        }
        else
        {
            foreach (var kvp in _leaderboardCache.Data)
            {
                if (DateTime.Now > kvp.Value._expiryDate)
                {
                    ScoreUtils.RequestHighScoresForLevel(kvp.Key, (List<Score> allScores) =>
                    {
                    }, (ServiceReturnError error) =>
                    {
                    });
                    // Stops after the first expired level, so at most one leaderboard refresh is
                    // sent per call.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Creates the parent folder on first use; WriteAllText then replaces any earlier file at the
    /// path.
    /// </summary>
    private void DumpJSON(string JSON, string path)
    {
        // Ensure parent directory exists
        if (!FileSystemUtils.DirectoryExists(Path.GetDirectoryName(path)))
        {
            FileSystemUtils.CreateDirectory(Path.GetDirectoryName(path));
        }

        // Write file to disk
        FileSystemUtils.WriteAllText(path, JSON);
    }

    /// <summary>
    /// Empties memory only; files on disk are left unchanged.
    /// </summary>
    public void Clear()
    {
        _friendCache.Data.Clear();
        _friendsMapProgressCache.Data.Clear();
        _leaderboardCache.Data.Clear();
    }
}
