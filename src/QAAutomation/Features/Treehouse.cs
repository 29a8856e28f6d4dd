/*
 * Test steps that open the MoshlingCollection screen from the map and check that its
 * CollectionSetsPanel scrolls in response to the up and down buttons and to swipes. They then
 * close the screen and check that the map returns. The panel is looked up once after opening;
 * every later step is skipped if it was not found, and the down steps also require canScrollDown.
 * Each scroll step records the panel's position, sends its input, then asserts that the panel
 * moved and then stopped within five seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;

namespace QAAutomation.Features {
	public class Treehouse : UITestFeature
	{
		public Treehouse() {}

		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();

				list.Add(ToMapFromMainMenu);
				list.Add(ToTreeHouseFromMap);
				list.Add(ClickUp);
				list.Add(SwipeUp);
				list.Add(SwipeDown);
				list.Add(ClickDown);
				list.Add (BackToMap);

				return list;
			}
		}

		protected override void AfterAllTests() {
			base.AfterAllTests();
			Cheats.SetFurthestLevelOneStar ("004");
		}

		IEnumerator ToTreeHouseFromMap (params object[] parameters) {			
			yield return UI.WaitToClickOn("MoshlingCollection", 10d, true, 1d);
			findScrollablePanel ("CollectionSetsPanel");
		}

		IEnumerator SwipeUp (params object[] parameters) {
			if (gotScrollablePanel) {
				StartScroll ();
				yield return UI.SwipeUp(100f);
				yield return AssertScrollUpWithinTime (5d);
				yield return AssertStoppedScrollingWithinTime (5d);
			}
		}

		IEnumerator SwipeDown (params object[] parameters) {
			// Up means the panel's y falls, so the up steps run first: a panel at y 0 has
			// canScrollDown false until ClickUp moves it to a negative y.
			if (gotScrollablePanel && canScrollDown) {
				StartScroll ();
				yield return UI.SwipeDown (100f);
				yield return AssertScrollDownWithinTime (5d);
				yield return AssertStoppedScrollingWithinTime (5d);
			}
		}

		IEnumerator ClickUp (params object[] parameters) {
			if (gotScrollablePanel) {
				StartScroll ();
				yield return UI.WaitToClickOn("UI/TopRight/UpButton", 10d, false, 1d);
				yield return AssertScrollUpWithinTime (5d);
				yield return AssertStoppedScrollingWithinTime (5d);
			}
		}

		IEnumerator ClickDown (params object[] parameters) {
			if (gotScrollablePanel && canScrollDown) {
				StartScroll ();
				yield return UI.WaitToClickOn("UI/BottomRight/DownButton", 10d, false, 1d);
				yield return AssertScrollDownWithinTime (5d);
				yield return AssertStoppedScrollingWithinTime (5d);
			}
		}

		IEnumerator BackToMap (params object[] parameters) {
			if (gotScrollablePanel) {
				yield return UI.WaitToClickOn("UI/TopRight/Close", 10d, true, 1d);
				yield return AssertReachMapWithinTime (5d);
				// Called with no name, this sets the panel reference to null.
				findScrollablePanel ();
			}
		}
	}
}
