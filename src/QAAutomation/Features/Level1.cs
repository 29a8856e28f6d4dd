/*
 * Test steps that enter level 1 from the main menu, dismiss its tutorial and leave through the
 * settings menu back to the map. Each step is guarded by a flag set by the step before it:
 * pressedPlay from ToMapFromMainMenu, then loadedLevel1 from LoadLevel1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;

namespace QAAutomation.Features
{
	public class Level1 : UITestFeature
	{
		public Level1 ()
		{}
		
		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();
				
				list.Add (ToMapFromMainMenu);
				list.Add (LoadLevel1);
				list.Add (DismissTutorial);
				list.Add (ExitLevelToMap);

				return list;
			}
		}

		bool loadedLevel1 = false;

		IEnumerator LoadLevel1(params object[] parameters)
		{
			// pressedPlay comes from the base class and becomes true only after ToMapFromMainMenu
			// has clicked Play, so this step does nothing if that step has not run.
			if (pressedPlay) {
				yield return ScrollToShowLevelNode ("001");
				yield return UI.WaitToClickOn ("MapLevelNode01", 10d);
				yield return UI.WaitToClickOn ("LevelDetailsPanel/PlayButton", 10d, true, 1d);
				loadedLevel1 = true;
			}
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
	}
}
