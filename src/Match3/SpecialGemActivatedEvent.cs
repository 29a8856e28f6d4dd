/*
 * Board event for a special gem: a GemInfo snapshot of the gem, plus a cell that is passed in
 * separately rather than read from the gem.
 */
using CommonTypes;


namespace Match3
{
    public class SpecialGemActivatedEvent : BoardChangedEvent
    {
        public SpecialGemActivatedEvent(Gem gem, Vector2Int position)
        {
            GemInfo = new GemInfo(gem);
            Position = position;
        }

        public GemInfo GemInfo{ get; private set; }
        public Vector2Int Position { get; private set; }

        public override string ToString()
        {
            return string.Format("Special Gem Activated {0} at postion {1}", GemInfo.GemRef, Position);
        }
    }
}
