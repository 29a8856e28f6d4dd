/*
 * Base class for the UI test features. It provides the main-menu-to-map step, movement tracking
 * for one scrollable panel, and timed assertions run through consumer.DoNow. It also tops up lives
 * before each test. Scroll checks compare the panel's current position with orig, which
 * StartScroll records before input is sent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;

namespace QAAutomation
{
	public abstract class UITestFeature : TestFeature
	{
		/// <summary>
		/// Set only after the Play click in ToMapFromMainMenu has been yielded; Level1 checks it
		/// before loading.
		/// </summary>
		protected bool pressedPlay = false;
		GameObject scrollablePanel;
	
		protected UITestFeature()
		{
		}
		
		protected IEnumerator ToMapFromMainMenu(params object[] parameters)
		{
			Application.LoadLevel("MainMenu");
			yield return UI.WaitToClickOn("GameObject/Play Button", 60d, true);
			pressedPlay = true;
		}

		Vector3 orig;
		Vector3 diff {
			get {
				return scrollablePanel.transform.position - orig;
			}
		}

		protected bool gotScrollablePanel {
			get {
				return scrollablePanel != null;
			}
		}

		protected bool canScrollDown {
			get {
				return scrollablePanel.transform.position.y < 0;
			}
		}

		protected void findScrollablePanel(string panelName = null) {
			scrollablePanel = panelName == null ? null : GameObject.Find (panelName);
		}

		protected void StartScroll() {
			orig = scrollablePanel.transform.position;
		}

		IEnumerator AssertConditionWithinTime(params object[] parameters)
		{
			// Expects exactly a boxed double, a condition and a string, in that order; the typed
			// Assert wrappers build this list.
			double timeToWait = (double)parameters [0];
			condition cond = (condition)parameters [1];
			string msg = (string)parameters [2];
			long msToWait = (long)(timeToWait * 1000);
			
			var timer = new System.Diagnostics.Stopwatch();
			timer.Start();
			while (timer.ElapsedMilliseconds < msToWait && !cond ()) {
				yield return new WaitForEndOfFrame ();
			}
			
			// Checked once more after the loop, so a condition that becomes true at the deadline
			// still passes; a failure reads, for example, "Not scrolled up within 5 seconds".
			if (!cond ()) { 
				throw new System.TimeoutException(string.Format("Not {0} within {1} seconds", msg, timeToWait));
			}
		}

		protected object AssertScrollUpWithinTime(double time) {
			condition upCondition = () => diff.y < 0;
			return @consumer.DoNow(AssertConditionWithinTime, time, upCondition, "scrolled up");
		}

		protected object AssertScrollDownWithinTime(double time) {
			condition downCondition = () => diff.y > 0;
			return @consumer.DoNow(AssertConditionWithinTime, time, downCondition, "scrolled down");
		}

		protected object AssertStoppedScrollingWithinTime(double time) {
			// Re-records orig on each poll that sees movement, so the check passes once the
			// panel's position is the same on two consecutive polls.
			condition stopCondition = () => {
				if (diff.y == 0) {
					return true;
				} else {
					StartScroll();
					return false;
				}
			};
			return @consumer.DoNow(AssertConditionWithinTime, time, stopCondition, "stopped scrolling");
		}

		protected object AssertReachMapWithinTime(double time) {
			condition stopCondition = () => GameObject.Find("MapLevelNode01") != null;
			return @consumer.DoNow(AssertConditionWithinTime, time, stopCondition, "reached map");
		}

		override protected void BeforeEachTest(EnumeratorConsumable test) {
			if (PlayerData.Instance != null) {
				// Tops lives up to 4, with one award per missing life counted from the value read
				// at the start: 1 life means three AwardLives(1) calls, and 4 or more means none.
				for (int i = PlayerData.Instance.NumberOfLives; i < 4; i++) {
					PlayerData.Instance.AwardLives (1);
				}
			}
			base.BeforeEachTest(test);
		}

		IEnumerator scrollToShowLevelNode(params object[] parameters)
		{
			yield break;
		}

		protected object ScrollToShowLevelNode(string uniqueName) {
			return @consumer.DoNow(scrollToShowLevelNode, uniqueName);
		}
	}
}
