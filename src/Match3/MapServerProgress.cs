/*
 * Reads and writes the player's map level on the Match3 backend and reads friends' map levels.
 * Each public method builds a JsonServiceRequest against the configured server URL and passes it
 * to BackendServices. The two reads are instant GET requests. Their success callbacks parse the
 * response and hand the result to the caller's callback. The friends parse also stores the list in
 * DataCacheManager, and GetFriendsProgress can answer from that cache first. The level write is a
 * queued POST with no callback, and Progress is the parsed form of one friend entry.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Match3
{
    public class MapServerProgress : SelfInstantiatingSingleton<MapServerProgress>, ISelfInstantiatingSingleton
    {

        #region ISelfInstantiatingSingleton
        public void OnAwake()
        {
        }

        public void OnDestroy()
        {
        }
        #endregion
        /// <summary>
        /// One friend's map entry. Every value is kept as a string, and the setters are private, so
        /// only the constructors assign them.
        /// </summary>
        public class Progress
        {
            public Progress()
            {
            }

            public Progress(string userID, string facebookID, string value)
            {
                UserID = userID;
                FacebookID = facebookID;
                Value = value;
            }

            /// <summary>
            /// Every one of "userId", "facebookId" and "level" must be present in the dictionary. A
            /// missing key makes the indexer throw KeyNotFoundException before the object exists.
            /// </summary>
            public Progress(IDictionary<string, string> deserializedJSON) : this(deserializedJSON["userId"], deserializedJSON["facebookId"], deserializedJSON["level"])
            {
            }

            public string UserID { get; private set; }
            public string FacebookID { get; private set; }
            public string Value { get; private set; }

            public override string ToString()
            {
                return string.Format("Score: UserID:{0}, FacebookID:{1}, Value:{2}", UserID, FacebookID, Value);
            }
        }

        /// <summary>
        /// The callback gets the level string, or an empty string when the response object is null.
        /// A null callback is allowed: the request still runs and its result is dropped. The
        /// callback is only reached through SuccessCallback.
        /// </summary>
        public void GetMapProgressOnServer(Action<string> completeCallback)
        {
            JsonServiceRequest request = new JsonServiceRequest
                                                              (SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL()
                                                               ,BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Map)
                                                               ,HttpMethod.GET
                                                               ,true);

            request.SuccessCallback = (obj) => {
                var map = ProcessNewMapProgressData(obj);
                if (completeCallback != null)
                {
                    completeCallback(map);
                }
            };

            request.AcceptType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.map.level.v1");

            SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
        }

        /// <summary>
        /// With useCache true and a non-empty cache, the callback can run twice. For example, with
        /// three cached friends it first runs at once with those three, then again with the
        /// server's list once the response arrives. Pass useCache false to get only the server
        /// answer.
        /// </summary>
        public void GetFriendsProgress(Action<List<Progress>> completeCallback, bool useCache = true)
        {
            // The callback null check comes first, so a null callback never reads the cache.
            if (completeCallback != null && SingletonBehaviour<DataCacheManager>.Instance.FriendsMapProgress.Count > 0 && useCache)
            {
                completeCallback(SingletonBehaviour<DataCacheManager>.Instance.FriendsMapProgress);
            }

            JsonServiceRequest request = new JsonServiceRequest
                                                              (SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL()
                                                               ,BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.MapFriends)
                                                               ,HttpMethod.GET
                                                               ,true);

            request.SuccessCallback = (obj) => {
                var progresses = ProcessNewFriendsProgressData(obj);
                if (completeCallback != null)
                {
                    completeCallback(progresses);
                }
            };

            request.AcceptType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.map.friends.v1");

            SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
        }

        /// <summary>
        /// Sends the body {"level": levelId} through the queued request path rather than the
        /// instant one. No success callback is set, so nothing here reads the server's reply.
        /// </summary>
        public void UpdateMapProgressOnServer(string levelId)
        {
            var serializableDataObject = new Dictionary<string, string>() { { "level", levelId } };

            JsonServiceRequest request = new JsonServiceRequest
                                                              (SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL()
                                                               ,BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Map)
                                                               ,HttpMethod.POST
                                                               ,true);
            request.SerializableDataObject = serializableDataObject;
            request.ContentType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.map.level.v1");
            SingletonBehaviour<BackendServices>.Instance.QueuedBackendRequest(request);
        }

        /// <summary>
        /// The response must be a dictionary whose "map" key holds a list of dictionaries. A
        /// missing key throws KeyNotFoundException, and a value of another shape throws
        /// InvalidCastException.
        /// </summary>
        private List<Progress> ProcessNewFriendsProgressData(object data)
        {
            IDictionary<string, object> responseData =  (IDictionary<string, object>) data;
            List<object> progressesObject = (List<object>)responseData["map"];
            List<Progress> progresses = new List<Progress>(progressesObject.Count);

            foreach (var scoreObject in progressesObject)
            {
                // Each value is turned into a string with ToString, so a numeric level such as 12
                // becomes "12" before Progress reads it. A null value here throws
                // NullReferenceException.
                var deserializedProgress = ((IDictionary<string, object>) scoreObject).ToDictionary( pair => pair.Key, pair => pair.Value.ToString());
                progresses.Add(new Progress(deserializedProgress));

            }
            // The cache is updated on every successful friends fetch, which is what the cached
            // branch in GetFriendsProgress later reads.
            SingletonBehaviour<DataCacheManager>.Instance.UpdateFriendsMapProgress(progresses);
            return progresses;
        }

        /// <summary>
        /// Unlike the friends path, "level" is cast directly to string. A numeric level in this
        /// response throws InvalidCastException instead of being converted.
        /// </summary>
        private string ProcessNewMapProgressData(object data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            var dataDict = (Dictionary<string, object>)data;
            var progress = (string)dataDict["level"];

            return progress;
        }
    }
}
