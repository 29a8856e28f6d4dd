// Stand-in for the Google Play Games plugin's PlayGamesPlatform (plugin not available here): never signed in.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
    /// <summary>
    /// The social platform for Google Play Games on a device without the service: sign-in fails,
    /// reports and scores are not sent.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform {
        static PlayGamesPlatform _instance;
        readonly PlayGamesLocalUser _user = new PlayGamesLocalUser();

        public static PlayGamesPlatform Instance {
            get {
                if (_instance == null) {
                    _instance = new PlayGamesPlatform();
                }
                return _instance;
            }
        }

        /// <summary>Makes this the platform behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate() {
            Debug.Log("[Google Play Games stand-in] Activate");
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return _user; } }

        public void Authenticate(ILocalUser user, Action<bool> callback) {
            user.Authenticate(callback);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            Debug.Log("[Google Play Games stand-in] ReportProgress " + achievementID + " " + progress + ": not signed in");
            if (callback != null) {
                callback(false);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback) {
            Debug.Log("[Google Play Games stand-in] ReportScore " + score + " on " + board + ": not signed in");
            if (callback != null) {
                callback(false);
            }
        }

        public void ShowAchievementsUI() {
            Debug.Log("[Google Play Games stand-in] ShowAchievementsUI: not signed in");
        }

        public void ShowLeaderboardUI() {
            Debug.Log("[Google Play Games stand-in] ShowLeaderboardUI: not signed in");
        }
    }

    internal class PlayGamesLocalUser : ILocalUser {
        /// <summary>
        /// This stub fails at once with callback(false) and makes no sign-in attempt. The real
        /// plugin tries to sign the player in through the Google Play Games service.
        /// </summary>
        public void Authenticate(Action<bool> callback) {
            Debug.Log("[Google Play Games stand-in] sign-in failed: no Google Play Games service on this device");
            if (callback != null) {
                callback(false);
            }
        }

        public bool authenticated { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool underage { get { return false; } }

        public void LoadFriends(Action<bool> callback) {
            if (callback != null) {
                callback(false);
            }
        }

        public string userName { get { return ""; } }
        public string id { get { return ""; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get { return null; } }
    }
}
