/*
 * Boost event for a hammer use carrying a success flag; BoostType is always HAMMER, and ToString
 * gives e.g. 'Hammer boost used (success: False)'.
 */
using CommonTypes;

namespace Match3
{
    public class HammerBoostUsedEvent : BoostUsedEvent
    {
        public HammerBoostUsedEvent(bool success)
        {
            Success = success;
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.HAMMER; }
        }

        public bool Success { get; private set; }

        public override string ToString()
        {
            return "Hammer boost used (success: " + Success + ")";
        }
    }
}
