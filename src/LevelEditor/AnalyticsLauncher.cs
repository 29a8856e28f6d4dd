/*
 * Replays a recorded game in the Game scene once tuning data has loaded. Start runs the tweak
 * loader, whose completion starts PlayRecording. ShowWith supplies the recording file and the
 * real-time flag, and it may be called before or after that point because PlayRecording polls
 * until a recording exists.
 */
using UnityEngine;
using System.Collections;

namespace LevelEditor {
	public class AnalyticsLauncher : MonoBehaviour {

		public AnalyticsLauncher()
		{
		}

		private RecordingGameComponent RecordingComponent
		{
			get; set;
		}
		
		private bool RealTime
		{
			get; set;
		}

		private void Start()
		{
			//preload tweaks
			TweakDataLoader tweakLoader = TweakLoaderFactory.NewLoader();
			tweakLoader.CompleteAction = () => 
			{
				StartCoroutine(PlayRecording());
			};
			StartCoroutine(tweakLoader.Process());
		}

		public void ShowWith(string recordingFilenameToVisualise,bool realTime)
		{
			RecordingComponent = new RecordingGameComponent(recordingFilenameToVisualise);
			RealTime = realTime;
		}

		private IEnumerator PlayRecording()
		{
			// Polls every 0.1 seconds; without a ShowWith call this loop never ends.
			while(RecordingComponent == null)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			if (TutorialManager.Instance != null)
			{
				TutorialManager.Instance.CompleteAllTutorials();
			}
			RecordingComponent.ShouldSimulateSwapTime = RealTime;
			MenuToGameExchangeData exchangeData = new MenuToGameExchangeData(RecordingComponent);
			SceneLoader.Instance.DownloadAndLoadScene("Game", exchangeData,true,() => {});
		}
	}
}
