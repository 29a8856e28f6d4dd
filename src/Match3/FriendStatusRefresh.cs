namespace Match3
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A thin manager that lets us fire off a request for updated friends progress, the listeners are responsible for requesting when required
    /// We, we do that to stay aligned with the PlayerLevelRefresh behaviour (refresh once, ask many), but this class is used when we need to refresh friends progress only without
    /// refreshing the rest of the player data (which is done by the PlayerLevelRefresh class)
    /// </summary>
    public class FriendStatusRefresh : MonoBehaviour
    {
        // Listeners that get notified whenever friends progress is updated
        private static List<Action<List<MapServerProgress.Progress>>> _friendProgressUpdate = new List<Action<List<MapServerProgress.Progress>>>();
        /// <summary>
        /// Holds the most recent friend progress so that new listeners get it at once; it stays
        /// empty until the first refresh succeeds.
        /// </summary>
        private static List<MapServerProgress.Progress> _lastUserLevelProgress = new List<MapServerProgress.Progress>();

        public static bool ShouldRefresh { get; set; }

        private void Update()
        {
            // Nothing is fetched until the backend exists and the player is logged in; a pending
            // ShouldRefresh flag waits until then.
            if(SingletonBehaviour<BackendServices>.Instance == null || !SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
                return;

            if (ShouldRefresh)
            {
                SelfInstantiatingSingleton<MapServerProgress>.Instance.GetFriendsProgress(FriendRequestCompleteCallback, false); // not high priority
                // The flag is cleared once the request is issued, so several callers asking in the
                // same frame cause only one fetch.
                ShouldRefresh = false;
            }
        }

        public static void AddFriendProgressUpdateListener(Action<List<MapServerProgress.Progress>> listener)
        {
            if (!_friendProgressUpdate.Contains(listener))
            {
                _friendProgressUpdate.Add(listener);
            }

            // A new listener is called straight away with the cached list, which may be empty, and
            // again on every later refresh.
            listener(_lastUserLevelProgress);
        }

        public static void RemoveFriendProgressUpdateListener(Action<List<MapServerProgress.Progress>> listener)
        {
            if (_friendProgressUpdate.Contains(listener))
            {
                _friendProgressUpdate.Remove(listener);
            }
        }

        void FriendRequestCompleteCallback(List<MapServerProgress.Progress> userLevelProgress)
        {
            // A null result keeps the previous data, yet listeners are still notified with it.
            if (userLevelProgress != null)
            {
                // The shared list is filled in place, so listeners holding a reference see it
                // change.
                _lastUserLevelProgress.Clear();
                _lastUserLevelProgress.AddRange(userLevelProgress);
            }

            foreach (var listener in _friendProgressUpdate)
            {
                listener(_lastUserLevelProgress);
            }
        }
    }
}
