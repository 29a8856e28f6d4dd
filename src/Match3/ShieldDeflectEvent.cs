/*
 * Board event that copies a tile's cell and a new lives count at construction; the tile itself is
 * not kept.
 */
using CommonTypes;

namespace Match3
{
    public class ShieldDeflectEvent : BoardChangedEvent
    {
        public ShieldDeflectEvent(Tile tile, int newLives)
        {
            GemPosition = tile.Position;
            NewLives = newLives;
        }

        public Vector2Int GemPosition { get; private set; }
        public int NewLives { get; private set; }

        public override string ToString()
        {
            return "Shield Deflect Event";
        }
    }
}
