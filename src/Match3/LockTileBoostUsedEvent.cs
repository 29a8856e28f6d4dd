/*
 * Boost event for a lock tile use: a success flag and a board cell, both fixed at construction.
 * BoostType is always LOCK_TILE, and ToString leaves the cell out.
 */
using CommonTypes;

namespace Match3
{
    public class LockTileBoostUsedEvent : BoostUsedEvent
    {
        public LockTileBoostUsedEvent(bool success, Vector2Int position)
        {
            this.Success = success;
            this.Position = position;
        }

        public override BoostType BoostType
        {
            get
            {
                return global::Match3.BoostType.LOCK_TILE;
            }
        }

        public bool Success { get; private set; }

        public Vector2Int Position { get; private set; }

        public override string ToString()
        {
            return "Lock Tile boost was used (success: " + Success + ")";
        }
    }
}
