/*
 * Event hub for the board that sends both emit methods straight to EventHub; the event version
 * passes stackFramesToSkip plus one.
 */
namespace Match3
{
    public class BoardEventHub : EventHub
    {
        public BoardEventHub(BoardState boardState)
        {
        }

        public override void EmitEvent(ModelChangedEvent modelChangedEvent)
        {
            base.EmitEvent(modelChangedEvent);
        }

        public override void EmitEventAndEndFrame(ModelChangedEvent modelChangedEvent, int stackFramesToSkip = 2)
        {
            base.EmitEventAndEndFrame(modelChangedEvent, stackFramesToSkip + 1);
        }
    }
}
