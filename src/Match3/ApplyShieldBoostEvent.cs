/*
 * Data-free boost event for a shield being applied; the removal and use events report the same
 * PERSISTENT_SHIELD, so only the event class distinguishes them.
 */
using CommonTypes;

namespace Match3
{
    public class ApplyShieldBoostEvent : BoostUsedEvent
    {
        public ApplyShieldBoostEvent()
        {
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.PERSISTENT_SHIELD; }
        }

        public override string ToString()
        {
            return "Boss Shield boost was applied";
        }
    }
}
