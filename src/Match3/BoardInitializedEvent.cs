/*
 * Board-change event carrying no data; its type alone is the signal.
 */
namespace Match3
{
	public class BoardInitializedEvent : BoardChangedEvent
	{
	}
}
