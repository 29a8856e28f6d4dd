using System;

namespace Match3
{
    /// <summary>
    /// Bit flags stored per cell in LevelTileData. NO_TILE (0) is a wall.
    /// </summary>
    [Flags]
    public enum TileType
    {
        NO_TILE = 0,
        NORMAL = 1,
        SPAWNER = 2,
        START_GAME_WITH_GEM = 4,
        CLEARABLE_WITH_ONE_LIFE = 8,
        CLEARABLE_WITH_TWO_LIVES = 16,
        TRAPPED = 32,
        FROZEN = 64,
        GLUMP_SPAWNER = 128,
        PATH = 256,
        TREEHOUSE = 512,
        CONVEYOR_BELT = 1024,
        INVALID = -1
    }

    public static class TileTypeExtensions
    {
        public static bool IsFrozen(this TileType tileType)
        {
            return TileUtil.IsFrozen(tileType);
        }
    }
}
