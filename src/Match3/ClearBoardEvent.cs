/*
 * Data-free board-change event with a fixed text for logs.
 */
namespace Match3
{
	public class ClearBoardEvent : BoardChangedEvent
	{	
		public ClearBoardEvent() { }

		public override string ToString()
		{
			return "Clear Board Event";
		}
	}
}
