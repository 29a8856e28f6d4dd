/*
 * Base for the map tests: supplies a ScrollTest step that scrolls the map to level node 080 and
 * then back to 001.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QAAutomation.Helpers;

namespace QAAutomation.Features
{
	public abstract class AbstractMap : UITestFeature
	{
		protected AbstractMap ()
		{
		}

		protected IEnumerator ScrollTest(params object[] parameters)
		{
			yield return ScrollToShowLevelNode("080");
			yield return ScrollToShowLevelNode("001");
		}
	}
}
