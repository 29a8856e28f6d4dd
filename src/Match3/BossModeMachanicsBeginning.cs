/*
 * Game event with no data, marking that boss mode mechanics begin.
 */
using CommonTypes;

namespace Match3
{
	public class BossModeMachanicsBeginning : GameChangedEvent
	{
		public BossModeMachanicsBeginning ()
		{

		}

		public override string ToString ()
		{
			return "Boss Mode Mechanics Beginning";
		}
	}
}
