/*
 * Classifies gem types for game rules and maps each gem type and color to a sprite name. The rule
 * predicates build on each other: IsStatic feeds CanBeSwappedByPlayer, which in turn feeds
 * CanBeTeleported and CanBeSwappedAutomatically, so changing one group changes the others. A type
 * and a color are packed into one int, with the type in the high bits and the color in the low
 * four. The harvest icon lookup decodes that int before choosing a sprite. Every method is static,
 * and the class keeps no state beyond its two public static fields.
 */
using System.Collections.Generic;

using UnityEngine;

// Helper class for gems in main game.
namespace Match3
{
    public class GemUtils
    {
        public GemUtils() { }
        /// <summary>
        /// Sets the width of the color field in a packed gem mask. GetGemTypeColorFromBitmask masks
        /// with a fixed 0x0f, so the two agree only while this stays 4. Because it is a plain
        /// static field, it can be reassigned at runtime.
        /// </summary>
        public static int BITS_RESERVED_FOR_COLOR = 4;

        /// <summary>
        /// Types that have a harvest icon. GetHarvestGemIconSpriteName returns an empty name for
        /// any type not in this list.
        /// </summary>
        public static readonly List<GemType> HARVEST_ALLOWABLE_GEM_TYPES = new List<GemType>() {
            GemType.NORMAL,
            GemType.HORIZONTAL_CLEARER,
            GemType.VERTICAL_CLEARER,
            GemType.NUKE,
            GemType.AREA,
            GemType.AREA_ROW,
            GemType.AREA_NUKE,
            GemType.SUPER_AREA,
            GemType.SUPER_NUKE,
            GemType.NUKE_ROWCOL
        };

        /// <summary>
        /// Unlike the harvest list, this includes CROSS_CLEARER. Bombs, extra-match gems, glumps
        /// and obstacles are not matchable.
        /// </summary>
        public static bool IsMatchableGem(GemType gemType)
        {

            return (gemType == GemType.NORMAL
            || gemType == GemType.AREA_ROW
            || gemType == GemType.AREA
            || gemType == GemType.AREA_ROW
            || gemType == GemType.AREA_NUKE
            || gemType == GemType.CROSS_CLEARER
            || gemType == GemType.SUPER_AREA
            || gemType == GemType.HORIZONTAL_CLEARER
            || gemType == GemType.NUKE
            || gemType == GemType.NUKE_ROWCOL
            || gemType == GemType.SUPER_NUKE
            || gemType == GemType.VERTICAL_CLEARER);
        }

        /// <summary>
        /// Returns false for COLOR_NONE, COLOR_6 and NOT_APPLICABLE, and true for every other
        /// value, RANDOM_COLOR included.
        /// </summary>
        public static bool IsAnActualColor(GemColor color)
        {
            return color != GemColor.COLOR_NONE
                   && color != GemColor.COLOR_6
                   && color != GemColor.NOT_APPLICABLE;
        }

        public static bool IsHarvestGemType(GemType gemType)
        {
            return HARVEST_ALLOWABLE_GEM_TYPES.Contains(gemType);
        }

        // New classifier grouping
        public static bool IsDirt(GemType gemType)
        {
            // Dig targets and rocks form the dirt group; HasDirtFringe returns the same answer.
            return gemType == GemType.DIG_TARGET || gemType == GemType.ROCK;
        }

        public static bool HasDirtFringe(GemType gemType)
        {
            return IsDirt(gemType);
        }

        /// <summary>
        /// A teleportable gem must be swappable by the player, which excludes blockers, creep,
        /// glumps and dig pieces. Droppables and treasure are also ruled out.
        /// </summary>
        public static bool CanBeTeleported(GemType gemType)
        {
            return CanBeSwappedByPlayer(gemType)
                    && !IsDroppable(gemType)
                    && !IsTresure(gemType);
        }

        /// <summary>
        /// The four super-merge sizes form the treasure group, which can be neither teleported nor
        /// hammered.
        /// </summary>
        public static bool IsTresure(GemType gemType)
        {
            return gemType == GemType.SMALL_SUPER_MERGE || gemType == GemType.MEDIUM_SUPER_MERGE || gemType == GemType.LARGE_SUPER_MERGE || gemType == GemType.LARGEST_SUPER_MERGE;
        }

        /// <summary>
        /// The static types are blockers, creep and creep spawners, as IsStatic defines them.
        /// </summary>
        public static bool CanBeSwappedByPlayer(GemType gemType)
        {
            return gemType != GemType.DIG_VICTORY
                   && gemType != GemType.DIG_TARGET
                   && !IsGlumpGem(gemType)
                   && gemType != GemType.HOME_TARGET
                   && gemType != GemType.ROCK
                   && !IsStatic(gemType);
        }

        /// <summary>
        /// Adds glumps and home targets back to the player-swappable set; dig pieces, rocks and
        /// static types remain excluded.
        /// </summary>
        public static bool CanBeSwappedAutomatically(GemType gemType)
        {
            return CanBeSwappedByPlayer(gemType) || IsGlumpGem(gemType) || gemType == GemType.HOME_TARGET;
        }

        /// <summary>
        /// Blockers, glumps, creep and rocks can be hammered. The spawner, dig pieces, home target,
        /// droppables and treasure cannot.
        /// </summary>
        public static bool CanBeHammered(GemType gemType)
        {

            return gemType != GemType.HOME_TARGET
                   && gemType != GemType.DIG_VICTORY
                   && gemType != GemType.DIG_TARGET
                   && !IsDroppable(gemType)
                   && gemType != GemType.CREEP_SPAWNER
                   && !IsTresure(gemType);
        }

        /// <summary>
        /// Blockers with one to five lives. IsStatic counts them as static, which bars them from
        /// player swaps.
        /// </summary>
        public static bool IsBlocker(GemType gemType)
        {
            return gemType == GemType.BLOCKER_1_LIFE ||
                gemType == GemType.BLOCKER_2_LIVES ||
                gemType == GemType.BLOCKER_3_LIVES ||
                gemType == GemType.BLOCKER_4_LIVES ||
                gemType == GemType.BLOCKER_5_LIVES;
        }

        /// <summary>
        /// The three numbered droppables and the moshling droppable; none of them can be teleported
        /// or hammered.
        /// </summary>
        public static bool IsDroppable(GemType gemType)
        {
            return gemType == GemType.DROPPABLE_1
                || gemType == GemType.DROPPABLE_2
                || gemType == GemType.DROPPABLE_3
                || gemType == GemType.DROPPABLE_MOSHLING;
        }

        public static bool IsStatic(GemType gemType)
        {
            return IsBlocker(gemType) || gemType == GemType.CREEP_SPAWNER || gemType == GemType.CREEP;
        }

        /// <summary>
        /// Decodes the mask into a type and a color, then picks an icon. A NORMAL gem uses its
        /// color prefix, both clearers share one stripe icon, and a type outside the harvest list
        /// yields an empty string. Example: a NORMAL gem of COLOR_3 gives "square".
        /// </summary>
        public static string GetHarvestGemIconSpriteName(int gemMask)
        {
            GemType gemType = GemType.NONE;
            GemColor gemColor = GemColor.NOT_APPLICABLE;
            GetGemTypeColorFromBitmask(gemMask, out gemType, out gemColor);

            string buttonSpriteName = string.Empty;
            string colorPrefix = GetColourVariantFilePrefix(gemColor);
            if (IsHarvestGemType(gemType))
            {

                switch (gemType)
                {
                    case GemType.NORMAL:
                        buttonSpriteName = colorPrefix;
                        break;

                    case GemType.HORIZONTAL_CLEARER:
                    case GemType.VERTICAL_CLEARER:
                        buttonSpriteName = "harvest_stripe";
                        break;

                    case GemType.AREA:
                        buttonSpriteName = "harvest_a";
                        break;

                    case GemType.NUKE:
                        buttonSpriteName = "rainbow";
                        break;

                    case GemType.AREA_ROW:
                        buttonSpriteName = "harvest_area_row";
                        break;

                    case GemType.AREA_NUKE:
                        buttonSpriteName = "harvest_area_nuke";
                        break;

                    case GemType.SUPER_AREA:
                        buttonSpriteName = "harvest_super_area";
                        break;

                    case GemType.SUPER_NUKE:
                        buttonSpriteName = "harvest_super_nuke";
                        break;

                    case GemType.NUKE_ROWCOL:
                        buttonSpriteName = "harvest_nuke_rowcol";
                        break;
                }
            }
            return buttonSpriteName;
        }

        public static string GetArmouredGlumpHelmetSpriteName(GemType gemType)
        {
            // The helmet number is one less than the lives count, so GLUMP_2_LIVES shows the first
            // helmet. A plain GLUMP and any other type get "invisible".
            if (gemType == GemType.GLUMP_2_LIVES)
            {
                return "glumpHelmet1";
            }
            else if (gemType == GemType.GLUMP_3_LIVES)
            {
                return "glumpHelmet2";
            }
            else if (gemType == GemType.GLUMP_4_LIVES)
            {
                return "glumpHelmet3";
            }
            else
            {
                return "invisible";
            }
        }

        public static string GetColourVariantFilePrefix(GemColor gemColor)
        {
            string colourVariantFilename = string.Empty;
            // COLOR_NONE, NOT_APPLICABLE and any unlisted value fall through to an empty prefix.
            // GemSpriteName then returns a bare suffix such as "Horizontal".
            switch (gemColor)
            {
                case GemColor.COLOR_1:
                    colourVariantFilename = "diamond";
                    break;

                case GemColor.COLOR_2:
                    colourVariantFilename = "circle";
                    break;

                case GemColor.COLOR_3:
                    colourVariantFilename = "square";
                    break;

                case GemColor.COLOR_4:
                    colourVariantFilename = "pentagon";
                    break;

                case GemColor.COLOR_5:
                    colourVariantFilename = "heart";
                    break;

                case GemColor.COLOR_6:
                    colourVariantFilename = "triangle";
                    break;

                case GemColor.RANDOM_COLOR:
                    colourVariantFilename = "random";
                    break;
            }

            return colourVariantFilename;
        }

        /// <summary>
        /// Rock and dig-target sprites are drawn at 98 percent of the full UV size; every other
        /// type uses full scale.
        /// </summary>
        public static Vector2 GetGemUVScale(GemType gemType)
        {
            if (gemType == GemType.ROCK)
            {
                return new Vector2(0.98f, 0.98f);
            }
            else if (gemType == GemType.DIG_TARGET)
            {
                return new Vector2(0.98f, 0.98f);
            }

            return Vector2.one;
        }

        /// <summary>
        /// Only the color-based branches, from NORMAL through the glumps, use the prefix; the rest
        /// use fixed names. Several types share art: DROPPABLE_MOSHLING uses drop1,
        /// LARGEST_SUPER_MERGE uses the large merge sprite, and HOME_TARGET uses dig_victory. Every
        /// unlisted type falls back to "invisible".
        /// </summary>
        public static string GemSpriteName(GemType gemType, GemColor gemColor, float variantSelector)
        {

            string colourVariantFilename = GetColourVariantFilePrefix(gemColor);

            if (gemType == GemType.NORMAL)
            {
                return colourVariantFilename;
            }
            else if (gemType == GemType.HORIZONTAL_CLEARER)
            {
                return colourVariantFilename + "Horizontal";
            }
            else if (gemType == GemType.VERTICAL_CLEARER)
            {
                return colourVariantFilename + "Vertical";
            }
            else if (gemType == GemType.BOMB)
            {
                return colourVariantFilename + "Bomb";
            }
            else if (gemType == GemType.AREA || gemType == GemType.AREA_NUKE || gemType == GemType.SUPER_AREA || gemType == GemType.AREA_ROW)
            {
                return colourVariantFilename + "Bubble";
            }
            else if (gemType == GemType.EXTRA_MATCHES)
            {
                return colourVariantFilename + "Extra";
            }
            else if (IsGlumpGem(gemType))
            {
                return colourVariantFilename + "_glump";
            }
            else if (gemType == GemType.WALL)
            {
                return "wall";
            }
            else if (gemType == GemType.DROPPABLE_1)
            {
                return "drop1";
            }
            else if (gemType == GemType.DROPPABLE_2)
            {
                return "drop2";
            }
            else if (gemType == GemType.DROPPABLE_3)
            {
                return "drop3";
            }
            else if (gemType == GemType.DROPPABLE_MOSHLING)
            {
                return "drop1";
            }
            else if (gemType == GemType.NUKE || gemType == GemType.NUKE_ROWCOL || gemType == GemType.SUPER_NUKE)
            {
                return "rainbow";
            }
            else if (gemType == GemType.BLOCKER_1_LIFE)
            {
                return "rock1";
            }
            else if (gemType == GemType.BLOCKER_2_LIVES)
            {
                return "rock2";
            }
            else if (gemType == GemType.BLOCKER_3_LIVES)
            {
                return "rock3";
            }
            else if (gemType == GemType.BLOCKER_4_LIVES)
            {
                return "rock4";
            }
            else if (gemType == GemType.BLOCKER_5_LIVES)
            {
                return "rock5";
            }
            else if (gemType == GemType.CREEP)
            {
                return "gloop";
            }
            else if (gemType == GemType.CREEP_SPAWNER)
            {
                return "gloopSpout";
            }
            else if (gemType == GemType.UNMATCHABLE)
            {
                return "boulder1";
            }
            else if (gemType == GemType.UNMATCHABLE_2_LIVES)
            {
                return "boulder2";
            }
            else if (gemType == GemType.UNMATCHABLE_3_LIVES)
            {
                return "boulder3";
            }
            else if (gemType == GemType.DIG_TARGET)
            {
                return "jellypenoNoDirt";
            }
            else if (gemType == GemType.DIG_VICTORY)
            {
                return "dig_victory";
            }
            else if (gemType == GemType.ROCK)
            {
                // For a selector in [0, 1), this picks one of four dirt sprites. For example, 0.6
                // gives floor(2.4) + 1, which is "Dirt_3". A selector of exactly 1 gives "Dirt_5".
                return "Dirt_" + (Mathf.FloorToInt(variantSelector * 4f) + 1);
            }
            else if (gemType == GemType.SMALL_SUPER_MERGE)
            {
                return "super_merge_small";
            }
            else if (gemType == GemType.MEDIUM_SUPER_MERGE)
            {
                return "super_merge_medium";
            }
            else if (gemType == GemType.LARGE_SUPER_MERGE)
            {
                return "super_merge_large";
            }
            else if (gemType == GemType.LARGEST_SUPER_MERGE)
            {
                return "super_merge_large";
            }
            else if (gemType == GemType.HOME_TARGET)
            {
                return "dig_victory";
            }

            // Default
            return "invisible";
        }

        /// <summary>
        /// Example: a type with value 3 and a color with value 2 pack to (3 &lt;&lt; 4) | 2 = 50.
        /// Colors must fit in four bits, or they spill into the type bits.
        /// </summary>
        public static int GetGemTypeBitMask(GemType gemType, GemColor gemColor)
        {
            return ((int)gemType << BITS_RESERVED_FOR_COLOR) | (int)gemColor;
        }

        public static void GetGemTypeColorFromBitmask(int bitmask, out GemType gemType, out GemColor gemColor)
        {
            // Reverses GetGemTypeBitMask: 50 >> 4 gives type 3, and 50 & 0x0f gives color 2.
            gemType = (GemType)(bitmask >> BITS_RESERVED_FOR_COLOR);
            gemColor = (GemColor)(bitmask & 0x0f);
        }

        public static bool DoesGemHaveSwapBounce(GemType gemType)
        {
            // Home targets and glumps skip the swap bounce; every other type, including unknown
            // ones, has it.
            switch (gemType)
            {
                case GemType.HOME_TARGET:
                case GemType.GLUMP:
                case GemType.GLUMP_2_LIVES:
                case GemType.GLUMP_3_LIVES:
                case GemType.GLUMP_4_LIVES:
                    return false;

                default:
                    return true;
            }
        }

        public static bool DoesGemBounce(GemType gemType)
        {
            // This has the opposite default to DoesGemHaveSwapBounce: only the listed types
            // bounce, so types such as AREA_ROW or SUPER_NUKE do not.
            switch (gemType)
            {
                case GemType.GLUMP:
                case GemType.GLUMP_2_LIVES:
                case GemType.GLUMP_3_LIVES:
                case GemType.GLUMP_4_LIVES:
                case GemType.NORMAL:
                case GemType.HORIZONTAL_CLEARER:
                case GemType.VERTICAL_CLEARER:
                case GemType.NUKE:
                case GemType.AREA:
                case GemType.DIG_VICTORY:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Glumps with any number of lives. Player swaps exclude them, but automatic swaps allow
        /// them.
        /// </summary>
        public static bool IsGlumpGem(GemType gemType)
        {
            switch (gemType)
            {
                case GemType.GLUMP:
                case GemType.GLUMP_2_LIVES:
                case GemType.GLUMP_3_LIVES:
                case GemType.GLUMP_4_LIVES:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Plain GLUMP is left out, matching GetArmouredGlumpHelmetSpriteName, which gives it no
        /// helmet.
        /// </summary>
        public static bool IsArmouredGlumpGem(GemType gemType)
        {
            switch (gemType)
            {
                case GemType.GLUMP_2_LIVES:
                case GemType.GLUMP_3_LIVES:
                case GemType.GLUMP_4_LIVES:
                    return true;

                default:
                    return false;
            }
        }
    }
}
