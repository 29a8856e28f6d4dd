/*
 * Data-free boost event for the shield being removed; it reports PERSISTENT_SHIELD like the apply
 * and use events, so only the class tells them apart.
 */
using CommonTypes;

namespace Match3
{
    public class RemoveShieldBoostEvent : BoostUsedEvent
    {
        public RemoveShieldBoostEvent()
        {
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.PERSISTENT_SHIELD; }
        }

        public override string ToString()
        {
            return "Shield Boost was removed";
        }
    }
}
