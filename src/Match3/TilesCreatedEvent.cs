/*
 * Board event listing the tiles that were newly created.
 */
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
    public class TilesCreatedEvent : BoardChangedEvent
    {
        public TilesCreatedEvent(IEnumerable<Tile> tiles)
        {
            // Select with ToArray builds the TileInfo snapshots eagerly, so a lazy input is
            // enumerated exactly once, here.
            TileInfos = tiles.Select(x => new TileInfo(x)).ToArray();
        }



        public TileInfo[] TileInfos { get; private set; }

        public override string ToString()
        {
            return "Tiles created (" + TileInfos.Length + ")";
        }
    }
}
