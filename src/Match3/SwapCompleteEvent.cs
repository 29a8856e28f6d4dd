/*
 * Data-free board event; ToString always returns 'Swap Complete Event'.
 */
using CommonTypes;

namespace Match3
{
    public class SwapCompleteEvent : BoardChangedEvent
    {
        public SwapCompleteEvent()
        {
        }

        public override string ToString()
        {
            return string.Format("Swap Complete Event");
        }
    }
}
