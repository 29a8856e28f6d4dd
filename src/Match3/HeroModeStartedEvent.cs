/*
 * Board-change event carrying the HeroModeController tier given at construction.
 */
namespace Match3
{
	public class HeroModeStartedEvent : BoardChangedEvent
	{
		public HeroModeStartedEvent(HeroModeController.HeroModeTier heroModeTier) {
			HeroModeTier = heroModeTier;
		}

		public HeroModeController.HeroModeTier HeroModeTier { get; private set; }
	}
}
