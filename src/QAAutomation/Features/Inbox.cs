/*
 * Test steps that load the first scene, tap the inbox button, close the login-required window that
 * follows and check that the map is showing again. After all tests it closes every window in the
 * game window stack.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;


namespace QAAutomation.Features
{
	public class Inbox : UITestFeature
	{
		public Inbox ()
		{
		}

		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();

				list.Add (TapInbox);
				list.Add (CancelLogin);

				return list;
			}
		}

		IEnumerator TapInbox(params object[] parameters)
		{
			SceneLoadingUtils.LoadIntoFirstScene(true); // "Map" named the map scene before the map was split into area scenes
			yield return UI.WaitToClickOn("TopLeft/InboxUI", 10d);
		}

		IEnumerator CancelLogin(params object[] parameters)
		{
			yield return UI.WaitToClickOn("LoginRequiredWindow/MainPanel/CloseButton", 10d);
			yield return PauseScriptForSeconds(5d);
			// Checked after a five-second pause; if MapLevelNode01 is not found, the step fails
			// with a TimeoutException.
			if (GameObject.Find("MapLevelNode01") == null) {
				throw new System.TimeoutException("Not returned to map");
			}
		}

		override protected void AfterAllTests() {
			base.AfterAllTests ();
			if (WindowStackController.Instance != null) {
				WindowStackController.Instance.GameWindowStack.CloseAllWindows ();
			}
		}
	}
}
