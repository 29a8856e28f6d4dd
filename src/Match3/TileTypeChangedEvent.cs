/*
 * Board event for a tile type change: a TileInfo snapshot, the type before the change, and the
 * removal cause.
 */
using CommonTypes;

namespace Match3
{
    public class TileTypeChangedEvent : BoardChangedEvent
    {
        public TileTypeChangedEvent(Tile tile, TileType originalType, TileType resultingType, GemRemovedEvent.CauseOfRemoval causeOfRemoval)
        {
            TileInfo = new TileInfo(tile);
            OriginalType = originalType;
            CauseOfRemoval = causeOfRemoval;
        }


        public TileInfo TileInfo { get; private set; }
        public TileType OriginalType { get; private set; }
        public GemRemovedEvent.CauseOfRemoval CauseOfRemoval { get; private set; }

        public override string ToString()
        {
            // The 'to' type is read from the TileInfo snapshot taken at construction, so it shows
            // the type the tile had at that moment.
            return string.Format("Type of tile {0} changed from {1}  to {2} ({3})", TileInfo.TileRef.Id, OriginalType, TileInfo.Type, CauseOfRemoval);
        }
    }
}
