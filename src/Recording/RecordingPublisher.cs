/*
 * Turns a Recording into JSON with JsonFx and the same type converters the parser registers. The
 * JSON then goes to a file path, a validation-test file, the fixed QA playback file, or a queued
 * POST to the backend. WriteOut and PublishToS3 stamp UserID and UserName onto the recording's
 * live RecordedData before serializing, so the Recording itself is changed by the call.
 * PublishToS3 returns the remote file name, or an empty string when there is no network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

namespace Recording {
    public static class RecordingPublisher {
        public static void WriteOut(Recording recording, string fileName) {
            RecordingData recordingData = recording.RecordedData;

            // Uses the Facebook user ID when one exists; otherwise both the ID and the name fall
            // back to "globalUser".
            recordingData.UserID = SingletonBehaviour<PlayerData>.Instance.HasFacebookUserId ? SingletonBehaviour<PlayerData>.Instance.FacebookUserId : "globalUser";
            // Only an exact empty string falls back to "globalUser"; a null name passes the check
            // and is kept as null.
            recordingData.UserName = SingletonBehaviour<PlayerData>.Instance.PlayerName != string.Empty ? SingletonBehaviour<PlayerData>.Instance.PlayerName : "globalUser";
            string json = Serialize(recording);

            if (!Directory.Exists(Path.GetDirectoryName(fileName))) {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            FileSystemUtils.WriteAllText(fileName, json);
        }

        public static void SaveValidationTest(Recording recording, string testName) {
            // Writes into the same folder, with the same extension, that
            // RecordingParser.GetAllValidationRecordings scans.
            string fileName = Application.streamingAssetsPath + "/ValidationRecordings/" + testName + ".txt";
            WriteOut(recording, fileName);
        }

        public static string PublishToS3(Recording recording) {
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                return string.Empty;
            }

            RecordingData recordingData = recording.RecordedData;

            // This is our anonymousID, fyi
            recordingData.UserID = SingletonBehaviour<PlayerData>.Instance.IdentityGameUserId;
            recordingData.UserName = SingletonBehaviour<PlayerData>.Instance.PlayerName != string.Empty ? SingletonBehaviour<PlayerData>.Instance.PlayerName : "globalUser";

            string jsonBlob = Serialize(recording);

            // DateTime.Now.ToString() follows the current culture, and only '/' and ':' are
            // replaced, so any spaces in the timestamp remain in the file name.
            string timeStamp = DateTime.Now.ToString().Replace("/", "-").Replace(":", "-");
            // The remote key is built as version/level name/level hash/user ID/timestamp.txt,
            // grouping uploads by build and level.
            string filename = string.Format("{0}/{1}/{2}/{3}/{4}.txt", SelfInstantiatingSingletonBehaviour<VersionNumber>.Instance.VersionInfo.Version, recordingData.LevelName, recordingData.LevelDescriptionHash, recordingData.UserID, timeStamp);

            Dictionary<string, object> metaData = new Dictionary<string, object>(); // this dictionary is converted to a json map
            metaData.Add("userID", recordingData.UserID);

            Dictionary<string, object> paramMap = new Dictionary<string, object>(); // this dictionary is converted to a json map
            paramMap.Add("fileName", filename);
            paramMap.Add("jsonBlob", jsonBlob);
            paramMap.Add("metadata", metaData);

            // The recording JSON is nested as a string field inside this MiniJSON envelope, not as
            // a JSON object.
            string json = MiniJSON.Json.Serialize(paramMap);

            JsonServiceRequest jsonRequest = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.LevelRecording), HttpMethod.POST, false, ServicesConfig.ApplicationName);
            jsonRequest.ContentType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.level.recording.v1");
            jsonRequest.SerializableDataObject = json;

            // The request is only queued, so the returned filename does not confirm that the
            // upload has happened.
            SingletonBehaviour<BackendServices>.Instance.QueuedBackendRequest(jsonRequest);

            return filename;
        }

        public static void SerializeAndWriteToPlaybackDirectory(Recording recording) {
            string json = Serialize(recording);

            string playbackPath = string.Format("{0}/Config/PulledRecordings/QA", Application.persistentDataPath);
            // The path is fixed, so each call overwrites the previous QA playback recording.
            string playbackFilePath = string.Format("{0}/Recording.m3r", playbackPath);

            if (!Directory.Exists(playbackPath)) {
                Directory.CreateDirectory(playbackPath);
            }

            FileSystemUtils.WriteAllText(playbackFilePath, json);
        }

        /// <summary>
        /// Reads RecordedData without taking the recording's lock.
        /// </summary>
        public static string Serialize(Recording recording) {
            RecordingData recordingData = recording.RecordedData;

            JsonWriterSettings jsonWriterSettings = new JsonWriterSettings();
            jsonWriterSettings.AddTypeConverter(new CommonTypes.Vector2IntJsonConverter());
            jsonWriterSettings.AddTypeConverter(new CommonTypes.RecordingActionJsonConverter());

            System.Text.StringBuilder recordingJson = new System.Text.StringBuilder();

            JsonWriter jsonWriter = new JsonWriter(recordingJson) {
                Settings = jsonWriterSettings
            };

            jsonWriter.Write(recordingData);

            return recordingJson.ToString();
        }
    }
}
