/*
 * Board-change event with no data; its type alone is the signal.
 */
using CommonTypes;

public class HomeGemCouldMoveEvent : Match3.BoardChangedEvent
{
	public HomeGemCouldMoveEvent() { }
}
