/*
 * Test steps that load level 1 from the first scene and dismiss its tutorial. They then restart
 * the level with the settings menu's retry button, dismiss the tutorial again and exit to the map.
 * Every step after LoadLevel1 checks loadedLevel1 and skips its clicks while it is false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;

namespace QAAutomation.Features
{
	public class RestartLevel : UITestFeature
	{
		public RestartLevel ()
		{}
		
		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();

				list.Add (LoadLevel1);
				list.Add (DismissTutorial);
				list.Add (ReplayLevel);
				list.Add (DismissTutorial);
				list.Add (ExitLevelToMap);
				
				return list;
			}
		}
		
		bool loadedLevel1 = false;
		
		IEnumerator LoadLevel1(params object[] parameters)
		{
			// Unlike Level1, this needs no ToMapFromMainMenu step before it, because it loads the
			// first scene itself.
			SceneLoadingUtils.LoadIntoFirstScene(true); // "Map" named the map scene before the map was split into area scenes
			yield return ScrollToShowLevelNode ("001");
			yield return UI.WaitToClickOn("MapLevelNode01", 10d);
			yield return UI.WaitToClickOn("LevelDetailsPanel/PlayButton", 10d, true, 1d);
			loadedLevel1 = true;
		}
		
		IEnumerator DismissTutorial(params object[] parameters)
		{
			if (loadedLevel1) {
				yield return UI.WaitToClickOn ("PlayButton", 12d, true, 1d);
			}
		}
		
		IEnumerator ExitLevelToMap(params object[] parameters)
		{
			if (loadedLevel1) {
				yield return UI.WaitToClickOn ("SettingsButton", 10d);
				yield return UI.WaitToClickOn ("BackButton", 10d, true, 1d);
			}
		}
		
		/// <summary>
		/// Opens the same settings button as ExitLevelToMap, but taps RetryButton instead of
		/// BackButton.
		/// </summary>
		IEnumerator ReplayLevel(params object[] parameters)
		{
			if (loadedLevel1) {
				yield return UI.WaitToClickOn ("SettingsButton", 10d);
				yield return UI.WaitToClickOn ("RetryButton", 10d, true, 1d);
			}
		}
	}
}
