/*
 * Test steps that open the soft currency window from the top bar and buy the small conversion
 * pack, once from the map and once inside level 1, before leaving the level. GetBackToMap checks
 * that the map is showing before the level is entered. The loadedLevel1 flag, set by LoadLevel1,
 * gates the tutorial and exit steps.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;


namespace QAAutomation.Features {
	public class BuyJelly : UITestFeature
	{
		public BuyJelly() {}

		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();
				
				list.Add (ToMapFromMainMenu);
				list.Add (TapBuyJelly);
				list.Add (BuySmallJelly);
				list.Add (GetBackToMap); // because tapping buy jelly sometimes fail
				list.Add (LoadLevel1);
				list.Add (DismissTutorial);
				list.Add (TapBuyJelly);
				list.Add (BuySmallJelly);
				list.Add (ExitLevelToMap);
				
				return list;
			}
		}

		bool loadedLevel1 = false;
		
		IEnumerator TapBuyJelly(params object[] parameters)
		{
			yield return UI.WaitToClickOn("TopBarWindow/SoftBit/SoftCurrencyButton", 10d);
		}
		IEnumerator GetBackToMap(params object[] parameters)
		{
			// Throws a TimeoutException when no object named MapLevelNode01 exists; otherwise it
			// waits to the end of the frame and the step ends.
			if (GameObject.Find ("MapLevelNode01") == null) {
				throw new System.TimeoutException ("Not returned to map");
			}
			yield return new WaitForEndOfFrame ();
		}
		IEnumerator BuySmallJelly(params object[] parameters)
		{
			yield return UI.WaitToClickOn("BuySoftCurrencyUI/Buttons/ConvertSButton", 10d);
			yield return PauseScriptForSeconds(5d);
		}
		IEnumerator LoadLevel1(params object[] parameters)
		{
			yield return ScrollToShowLevelNode ("001");
			yield return UI.WaitToClickOn("MapLevelNode01", 10d);
			yield return UI.WaitToClickOn("LevelDetailsPanel/PlayButton", 10d, true);
			// Set only after both clicks have been yielded; until then DismissTutorial and
			// ExitLevelToMap skip their clicks.
			loadedLevel1 = true;
		}
		IEnumerator DismissTutorial(params object[] parameters)
		{
			if (loadedLevel1) {
				yield return UI.WaitToClickOn ("PlayButton", 12d, true);
			}
		}
		IEnumerator ExitLevelToMap(params object[] parameters)
		{
			if (loadedLevel1) {
				yield return UI.WaitToClickOn ("SettingsButton", 10d);
				yield return UI.WaitToClickOn ("BackButton", 10d, true);
			}
		}
	}
}
