/*
 * Board-change event pairing a reference to a gem with a counter value given at construction.
 */
using CommonTypes;

namespace Match3
{
	public class BombCounterChangedEvent : BoardChangedEvent
	{
		public BombCounterChangedEvent(Gem gem, int counterValue)
		{
			Gem = new GemRef(gem);
			CounterValue = counterValue;
		}

		public GemRef Gem { get; private set; }

		public int CounterValue { get; private set; }
    }
}
