/*
 * Reads recording JSON into RecordingData using JsonFx, with the Vector2Int and recording-action
 * type converters registered so custom fields can be rebuilt. It reads from one of three sources:
 * a named file under the persistent data path's Config/PulledRecordings folder, a raw string, or
 * every .txt file in the streaming-assets ValidationRecordings folder. If that validation folder
 * is missing, the result is an empty list rather than an exception.
 */
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

namespace Recording {
    public class RecordingParser {
        public RecordingParser() {
        }

        public List<ValidationRecording> GetAllValidationRecordings() {
            List<ValidationRecording> validationRecordings = new List<ValidationRecording>();

            string filepath = string.Format("{0}/ValidationRecordings/", Application.streamingAssetsPath);

            if (!FileSystemUtils.DirectoryExists(filepath)) {
                return validationRecordings;
            }

            // Only .txt files are picked up, which matches the extension
            // RecordingPublisher.SaveValidationTest writes.
            string[] recordings = Directory.GetFiles(filepath, "*.txt");

            foreach (string recording in recordings) {
                // Keeps only the name after the last '/', so ".../ValidationRecordings/test.txt"
                // becomes "test.txt". ParseValidationRecording then rebuilds the full path from
                // that name, and the same name becomes the ValidationRecording's Name.
                string filename = recording.Substring(recording.LastIndexOf('/') + 1);
                validationRecordings.Add(new ValidationRecording(filename, ParseValidationRecording(filename)));
            }

            return validationRecordings;
        }

        public RecordingData ParseRecording(string recordingFilename) {
            // The argument is relative to PulledRecordings and may include a subfolder. For
            // example, "QA/Recording.m3r" reads the file that
            // RecordingPublisher.SerializeAndWriteToPlaybackDirectory writes.
            recordingFilename = Application.persistentDataPath + "/Config/PulledRecordings/" + recordingFilename;
            Debug.Log(recordingFilename);

            JsonReaderSettings jsonReaderSettings = new JsonReaderSettings();
            jsonReaderSettings.AddTypeConverter(new CommonTypes.Vector2IntJsonConverter());
            jsonReaderSettings.AddTypeConverter(new CommonTypes.RecordingActionJsonConverter());

            JsonReader jsonReader = new JsonReader(FileSystemUtils.ReadAllText(recordingFilename), jsonReaderSettings);
            object result = jsonReader.Deserialize(typeof(RecordingData));
            return (RecordingData)result;
        }

        /// <summary>
        /// Same converters and deserialization as ParseRecording, but it takes the JSON text
        /// directly, with no file access.
        /// </summary>
        public RecordingData ParseRecordingFileContents(string recordingFileContents) {
            JsonReaderSettings jsonReaderSettings = new JsonReaderSettings();
            jsonReaderSettings.AddTypeConverter(new CommonTypes.Vector2IntJsonConverter());
            jsonReaderSettings.AddTypeConverter(new CommonTypes.RecordingActionJsonConverter());

            JsonReader jsonReader = new JsonReader(recordingFileContents, jsonReaderSettings);
            object result = jsonReader.Deserialize(typeof(RecordingData));
            return (RecordingData)result;
        }

        private RecordingData ParseValidationRecording(string recordingFilename) {
            recordingFilename = Application.streamingAssetsPath + "/ValidationRecordings/" + recordingFilename;
            Debug.Log(recordingFilename);

            JsonReaderSettings jsonReaderSettings = new JsonReaderSettings();
            jsonReaderSettings.AddTypeConverter(new CommonTypes.Vector2IntJsonConverter());
            jsonReaderSettings.AddTypeConverter(new CommonTypes.RecordingActionJsonConverter());

            JsonReader jsonReader = new JsonReader(FileSystemUtils.ReadAllText(recordingFilename), jsonReaderSettings);

            Debug.Log("jsonReader: " + jsonReader);
            object result = jsonReader.Deserialize(typeof(RecordingData));
            return (RecordingData)result;
        }
    }
}
