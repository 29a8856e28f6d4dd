/*
 * Board-change event holding the BoardState given at construction, with a fixed log text.
 */
namespace Match3
{
	public class BoardReshuffleFailedEvent : BoardChangedEvent
	{
		public BoardReshuffleFailedEvent(BoardState boardState)
		{
			BoardState = boardState;
		}

		public override string ToString()
		{
			return "Board reshuffle failed";
		}

		public BoardState BoardState { get; private set; }
	}
}
