/*
 * Data-free boost event whose BoostType is always SUPER_BOOST, with a fixed ToString message.
 */
using CommonTypes;

namespace Match3
{
    public class SuperGemBoostUsedEvent : BoostUsedEvent
    {
        public SuperGemBoostUsedEvent()
        {
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.SUPER_BOOST; }
        }

        public override string ToString()
        {
            return "Super Gem boost was used.";
        }
    }
}
