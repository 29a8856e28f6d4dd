/*
 * Data-free boost event whose BoostType is always FREEZE_TIME and whose ToString is a fixed
 * message.
 */
using CommonTypes;

namespace Match3
{
    public class FreezeTimeBoostUsedEvent : BoostUsedEvent
    {
        public FreezeTimeBoostUsedEvent()
        {
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.FREEZE_TIME; }
        }

        public override string ToString()
        {
            return "Freeze Time boost was used.";
        }
    }
}
