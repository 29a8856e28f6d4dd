/*
 * Data-free board event whose ToString is fixed as 'Initial Resolve Complete'.
 */
namespace Match3
{
    public class InitialResolveBoardCompleteEvent : BoardChangedEvent
    {
        public InitialResolveBoardCompleteEvent()
        {
        }

        public override string ToString()
        {
            return "Initial Resolve Complete";
        }
    }
}
