/*
 * Game event recording the type, colour and board cell of a collected harvest gem, fixed at
 * construction; with no ToString override, the inherited text is used.
 */
using CommonTypes;

namespace Match3
{
    public class HarvestGemCollectedEvent : GameChangedEvent
    {
        public HarvestGemCollectedEvent(GemType gemType, GemColor gemColor, Vector2Int gemPosition)
        {
            HarvestGemType = gemType;
            HarvestGemColor = gemColor;
            HarvestGemPosition = gemPosition;
        }

        public GemType HarvestGemType { get; private set; }
        public GemColor HarvestGemColor { get; private set; }
        public Vector2Int HarvestGemPosition { get; private set; }
    }
}
