/*
 * Longer map test: after reaching the map from the main menu it queues the same ScrollTest step 20
 * times, 21 steps in all.
 */
using System.Collections.Generic;

namespace QAAutomation.Features
{
	public class MapLong : AbstractMap
	{
		public MapLong ()
		{
		}

		
		public override List<EnumeratorConsumable> EnabledTests {
			get {
				List<EnumeratorConsumable> list = new List<EnumeratorConsumable>();
				
				list.Add (ToMapFromMainMenu);
				for (int i = 0; i < 20; i++)
					list.Add (ScrollTest);
				
				return list;
			}
		}
	}
}
