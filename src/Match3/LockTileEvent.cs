/*
 * Board event that copies a tile's cell and a lock count, and derives a spawner kind from the
 * tile's type at construction; the tile itself is not kept.
 */
using System;
using CommonTypes;

namespace Match3
{
    public class LockTileEvent : BoardChangedEvent
    {
        public enum Spawner
        {
            GLUMP_SPAWNER,
            GLOOP_SPAWNER
        }

        public LockTileEvent(Tile tile, int lockCount)
        {
            GemPosition = tile.Position;
            // Any tile that TileUtil does not report as a glump spawner is labelled GLOOP_SPAWNER.
            SpawnerType = TileUtil.IsGlumpSpawner(tile.Type) ? Spawner.GLUMP_SPAWNER : Spawner.GLOOP_SPAWNER;
            this.LockCount = lockCount;
        }

        public Spawner SpawnerType { get; private set; }
        public Vector2Int GemPosition { get; private set; }
        public int LockCount { get; private set; }

        public override string ToString()
        {
            return "Lock Tile Event";
        }
    }
}
