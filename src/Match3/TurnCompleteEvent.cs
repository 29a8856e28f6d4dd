/*
 * Data-free board event; ToString always returns 'Turn complete'.
 */
namespace Match3
{
    public class TurnCompleteEvent : BoardChangedEvent
    {
        public TurnCompleteEvent()
        {
        }

        public override string ToString()
        {
            return "Turn complete";
        }
    }
}
