/*
 * Test steps that open the hard currency window from the top bar and buy the small pack, first on
 * the map and then again inside level 1, before leaving the level. The loadedLevel1 flag is set
 * once LoadLevel1 finishes. It switches later steps between map and in-level behaviour, so the
 * order of the steps in EnabledTests matters.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;


namespace QAAutomation.Features {
	public class BuyDiamonds : UITestFeature
	{
		public BuyDiamonds() {}

		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();
				
				list.Add (TapBuyDiamonds);
				list.Add (BuySmallDiamonds);
				list.Add (LoadLevel1);
				list.Add (DismissTutorial);
				list.Add (TapBuyDiamonds);
				list.Add (BuySmallDiamonds);
				list.Add (ExitLevelToMap);
				
				return list;
			}
		}
		
		/// <summary>
		/// Stays false until LoadLevel1 has yielded both of its clicks; until then DismissTutorial
		/// and ExitLevelToMap do nothing.
		/// </summary>
		bool loadedLevel1 = false;
		
		IEnumerator TapBuyDiamonds(params object[] parameters)
		{
			// Only the first TapBuyDiamonds reloads the first scene; the second one runs after
			// LoadLevel1 and taps the button inside the level.
			if (!loadedLevel1) {
				SceneLoadingUtils.LoadIntoFirstScene(true); // "Map" named the map scene before the map was split into area scenes
			}
			yield return UI.WaitToClickOn("TopBarWindow/HardBit/HardCurrencyButton", 10d);
		}
		IEnumerator BuySmallDiamonds(params object[] parameters)
		{
			yield return UI.WaitToClickOn("BuyHardCurrencyUI/Small/BuySButton", 10d);
			yield return PauseScriptForSeconds(5d);
			if (GameObject.Find("MapLevelNode01") == null) {
				throw new System.TimeoutException("Not returned to map");
			}
		}
		IEnumerator LoadLevel1(params object[] parameters)
		{
			yield return ScrollToShowLevelNode ("001");
			yield return UI.WaitToClickOn("MapLevelNode01", 10d);
			yield return UI.WaitToClickOn("LevelDetailsPanel/PlayButton", 10d, true);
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
