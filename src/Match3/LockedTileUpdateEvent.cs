/*
 * Board event with the same fields and derivation as LockTileEvent but its own Spawner enum, so
 * converting between the two enums needs a cast.
 */
using System;
using CommonTypes;
namespace Match3
{
	public class LockedTileUpdateEvent : BoardChangedEvent {

        public enum Spawner
        {
            GLUMP_SPAWNER,
            GLOOP_SPAWNER
        }


        public LockedTileUpdateEvent(Tile tile, int lockCount)
        {
            GemPosition = tile.Position;
            // Any tile type not reported as a glump spawner maps to GLOOP_SPAWNER; a null tile
            // throws on the first line above.
            SpawnerType = TileUtil.IsGlumpSpawner(tile.Type) ? Spawner.GLUMP_SPAWNER : Spawner.GLOOP_SPAWNER;
            this.LockCount = lockCount;
        }

        public Spawner SpawnerType { get; private set; }
        public Vector2Int GemPosition { get; private set; }
        public int LockCount { get; private set; }

        public override string ToString()
        {
            return "Lock Tile Update Event";
        }
	}
}
