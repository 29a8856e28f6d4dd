/*
 * Board-change event with no data; its type alone is the signal.
 */
namespace Match3
{
	public class HeroModeEndedEvent : BoardChangedEvent
	{
		public HeroModeEndedEvent() {
		}
	}
}
