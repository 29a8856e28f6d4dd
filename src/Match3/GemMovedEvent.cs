/*
 * Records a gem's move from one tile to another. It keeps references to the gem and both tiles,
 * plus the gem's type and the two tile positions read at construction. ToString prints the gem
 * with both positions.
 */
using System;
using CommonTypes;

namespace Match3
{
    public class GemMovedEvent : BoardChangedEvent
    {
        public GemMovedEvent(Gem gem, Tile sourceTile, Tile destinationTile)
        {
            // A null gem is rejected here with InvalidOperationException. Both tiles must also be
            // non-null, since their Position is read further down.
            if (gem == null) {
                throw new InvalidOperationException("Created gem moved event with null gem!");
            }
            Type = gem.Type;
            Gem = new GemRef(gem);
            SourceTile = new TileRef(sourceTile);
            DestinationTile = new TileRef(destinationTile);

            this.SourcePosition = sourceTile.Position;
            this.DestinationPosition = destinationTile.Position;
        }

        public GemRef Gem { get; private set; }

        public GemType Type { get; private set; }

        public TileRef DestinationTile { get; private set; }

        public TileRef SourceTile { get; private set; }

        public Vector2Int SourcePosition { get; private set; }

        public Vector2Int DestinationPosition { get; private set; }

        public override string ToString()
        {
            return string.Format("Gem {0} moved from {1} to {2}", this.Gem, SourcePosition, DestinationPosition);
        }
    }
}
