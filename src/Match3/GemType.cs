/*
 * Gives every gem kind a fixed number for level data and gem masks, and adds extension shortcuts
 * that pass the dirt and armoured-glump checks on to GemUtils.
 */
namespace Match3
{
    /// <summary>
    /// Values are stored in level data and gem masks ((int)type &lt;&lt; 4 | colour), so every
    /// member keeps an explicit number. NONE (0) means "no gem".
    /// </summary>
    public enum GemType
    {
        NONE = 0,
        NORMAL = 1,
        HORIZONTAL_CLEARER = 2,
        VERTICAL_CLEARER = 3,
        NUKE = 4,
        AREA = 5,
        /// <summary>
        /// A bomb of COLOR_2 packs as 6 &lt;&lt; 4 | 2 = 98, with the colour in the low four bits.
        /// </summary>
        BOMB = 6,
        EXTRA_MATCHES = 7,
        WALL = 8,
        /// <summary>
        /// The blocker kinds run on from 9 to 13, one value for each count of lives from 1 to 5.
        /// </summary>
        BLOCKER_1_LIFE = 9,
        BLOCKER_2_LIVES = 10,
        BLOCKER_3_LIVES = 11,
        BLOCKER_4_LIVES = 12,
        BLOCKER_5_LIVES = 13,
        CREEP = 14,
        CREEP_SPAWNER = 15,
        UNMATCHABLE = 16,
        UNMATCHABLE_2_LIVES = 17,
        UNMATCHABLE_3_LIVES = 18,
        DROPPABLE_1 = 19,
        DROPPABLE_2 = 20,
        DROPPABLE_3 = 21,
        DROPPABLE_MOSHLING = 22,
        DIG_TARGET = 23,
        DIG_VICTORY = 24,
        ROCK = 25,
        SMALL_SUPER_MERGE = 26,
        MEDIUM_SUPER_MERGE = 27,
        LARGE_SUPER_MERGE = 28,
        LARGEST_SUPER_MERGE = 29,
        CROSS_CLEARER = 30,
        AREA_NUKE = 31,
        AREA_ROW = 32,
        SUPER_AREA = 33,
        SUPER_NUKE = 34,
        NUKE_ROWCOL = 35,
        HOME_TARGET = 36,
        /// <summary>
        /// GlumpGem.Type maps 1 life to GLUMP and 2, 3 and 4 lives to the next three values; more
        /// than 4 lives also gives GLUMP_4_LIVES.
        /// </summary>
        GLUMP = 37,
        GLUMP_2_LIVES = 38,
        GLUMP_3_LIVES = 39,
        GLUMP_4_LIVES = 40,
        EXPLOSION = 41
    }

    public static class GemTypeExtensions
    {
        public static bool IsDirt(this GemType gemType)
        {
            return GemUtils.IsDirt(gemType);
        }

        /// <summary>
        /// Forwards the check to GemUtils, so a call reads as a member of the type value.
        /// </summary>
        public static bool IsArmouredGlumpGem(this GemType gemType)
        {
            return GemUtils.IsArmouredGlumpGem(gemType);
        }
    }
}
