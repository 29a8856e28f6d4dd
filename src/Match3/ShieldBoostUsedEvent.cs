/*
 * Boost event for a shield use carrying a success flag; its BoostType, PERSISTENT_SHIELD, is
 * shared with the apply and remove shield events.
 */
using CommonTypes;

namespace Match3
{
    public class ShieldBoostUsedEvent : BoostUsedEvent
    {
        public ShieldBoostUsedEvent(bool success)
        {
            Success = success;
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.PERSISTENT_SHIELD; }
        }

        public bool Success { get; private set; }

        public override string ToString()
        {
            return string.Format("Shielc Boost was used (success: {0}", Success);
        }
    }
}
