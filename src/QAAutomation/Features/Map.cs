/*
 * Map test that goes from the main menu to the map and then runs the inherited ScrollTest once.
 */
using UnityEngine;
using System.Collections.Generic;
using QAAutomation.Helpers;

namespace QAAutomation.Features
{
	public class Map : AbstractMap
	{
		public Map ()
		{
		}
		
		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();
				
				list.Add (ToMapFromMainMenu);
				list.Add (ScrollTest);
				
				return list;
			}
		}
	}
}
