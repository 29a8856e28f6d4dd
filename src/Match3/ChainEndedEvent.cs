/*
 * Marks a chain index as ended; ScoreController then sets its current chain to that index plus
 * one.
 */
namespace Match3
{
	public class ChainEndedEvent : BoardChangedEvent
	{
		public ChainEndedEvent(int chainIndex)
		{
			ChainIndex = chainIndex;
		}

		public override string ToString()
		{
			return string.Format("Chain index {0} ended", ChainIndex);
		}

		public int ChainIndex { get; private set; }
    }
}
