/*
 * Boost event for a teleport use carrying a success flag; BoostType is always TELEPORT, and
 * ToString shows the flag.
 */
using CommonTypes;

namespace Match3
{
    public class TeleportBoostUsedEvent : BoostUsedEvent
    {
        public TeleportBoostUsedEvent(bool success)
        {
            Success = success;
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.TELEPORT; }
        }

        public bool Success { get; private set; }

        public override string ToString()
        {
            return "Teleport boost was used (success: " + Success + ")";
        }
    }
}
