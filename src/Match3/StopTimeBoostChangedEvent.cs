/*
 * Board event with one flag saying whether time is now stopped.
 */
namespace Match3
{
    public class StopTimeBoostChangedEvent : BoardChangedEvent
    {
        public StopTimeBoostChangedEvent(bool timeHasStopped)
        {
            TimeHasStopped = timeHasStopped;
        }

        public bool TimeHasStopped { get; private set; }
    }
}
