/*
 * Copies a QA recording named by the launch URL into the persistent data folder and starts the
 * game scene to replay it. Start runs the tweak loader as a coroutine, and PlayRecording runs only
 * when the loader finishes. The replay goes ahead only if an MD5 of the loaded level description
 * matches the hash stored in the recording.
 */
using UnityEngine;
using System.IO;
using P31Hashing;

namespace LevelEditor
{
	public class QAReplayLauncher : MonoBehaviour
	{
		void Start()
		{
			TweakDataLoader loader = TweakLoaderFactory.NewLoader();
			// The replay is deferred to the loader's completion callback, so the level description
			// and localisation tweak data exist before they are read below.
			loader.CompleteAction = delegate() { PlayRecording(); };
			
			StartCoroutine( loader.Process() );
		}
		
		void PlayRecording()
		{
            // We're using the access code below to play replays from QA, this disables the tutorials.
            if (SingletonBehaviour<TutorialManager>.Instance != null)
            {
                SingletonBehaviour<TutorialManager>.Instance.CompleteAllTutorials();
            }
            
            if( LaunchURLManager.LaunchURLWasProvided )
			{
				string launchUrlRecordingPath = LaunchURLManager.LaunchURLAsFilePath;
                var targetPiratesDir = string.Format("{0}/Config/PulledRecordings/QA", Application.persistentDataPath); 
				Directory.CreateDirectory( targetPiratesDir );
                var targetPath = string.Format("{0}/Recording.m3r", targetPiratesDir);
				// The overwrite flag replaces any earlier pulled recording. The relative path
				// below is used whether or not this copy happened.
				File.Copy(launchUrlRecordingPath, targetPath, true);
			}
			
			RecordingGameComponent recordingGameComponent = new RecordingGameComponent("QA/Recording.m3r");
			
			// Check to see if we have the correct level description
			string serialized = TweakSystem.Instance.Serialize(recordingGameComponent.LevelDescription.UniqueLevelName, recordingGameComponent.LevelDescription);
			// A mismatch throws here, so the scene is never loaded with the wrong level layout.
			string hash = HashUtils.GetHashString(serialized, HashUtils.HashType.MD5);
			if(hash != recordingGameComponent.RecordedData.LevelDescriptionHash)
			{
				// We do not have the corresponding level description
				throw new System.InvalidOperationException( string.Format("No level description found with hash {0}",recordingGameComponent.RecordedData.LevelDescriptionHash));
			}

			recordingGameComponent.ShouldSimulateSwapTime = true;
			
			MenuToGameExchangeData data = new MenuToGameExchangeData(recordingGameComponent);
			
			LocalisationController.Instance.ApplyTweakData();
			
			// Send the data along:
			SceneLoader.Instance.DownloadAndLoadScene("Game", data, false, () => {});
		}
		
	}
}
