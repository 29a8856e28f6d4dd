/*
 * Answers questions about a tile's TileType bit flags and maps tiles to sprite names for the board
 * and the level editor. Most predicates test one flag with a bitwise AND, so a tile can be
 * spawner, path and frozen at once. The clearable, swappable and hammerable checks are built from
 * those predicates. The sprite lookups test flags in a fixed order and return the first match, so
 * when several flags are set the earlier test wins, and an empty string means no sprite for that
 * layer.
 */
namespace Match3
{
    public class TileUtil
    {
        public static bool IsOccupied(TileType tileType)
        {
            // Any nonzero value counts as occupied, even one with no named flag bit set; IsWall
            // below is its exact opposite.
            return tileType != 0;
        }

        public static bool IsNormal(TileType tileType)
        {
            return (tileType & TileType.NORMAL) != 0;
        }

        public static bool IsWall(TileType tileType)
        {
            return tileType == 0;
        }

        public static bool IsSpawner(TileType tileType)
        {
            return (tileType & TileType.SPAWNER) != 0;
        }

        public static bool IsStartingWithGem(TileType tileType)
        {
            return (tileType & TileType.START_GAME_WITH_GEM) != 0;
        }

        public static bool IsStartingWithoutGem(TileType tileType)
        {
            return !IsStartingWithGem(tileType);
        }

        public static bool IsGlumpSpawner(TileType tileType)
        {
            return (tileType & TileType.GLUMP_SPAWNER) != 0;
        }

        public static bool IsClearable(TileType tileType)
        {
            return IsOneLifeClearable(tileType) || IsTwoLifeClearable(tileType);
        }

        public static bool IsOneLifeClearable(TileType tileType)
        {
            return (tileType & TileType.CLEARABLE_WITH_ONE_LIFE) != 0;
        }

        public static bool IsTwoLifeClearable(TileType tileType)
        {
            return (tileType & TileType.CLEARABLE_WITH_TWO_LIVES) != 0;
        }

        public static bool IsTrapped(TileType tileType)
        {
            return (tileType & TileType.TRAPPED) != 0;
        }

        public static bool IsFrozen(TileType tileType)
        {
            return (tileType & TileType.FROZEN) != 0;
        }

        public static bool IsPath(TileType tileType)
        {
            return (tileType & TileType.PATH) != 0;
        }

        public static bool IsTreeHouse(TileType tileType)
        {
            return (tileType & TileType.TREEHOUSE) != 0;
        }

        public static bool IsConveyorBelt(TileType tileType)
        {
	        return (tileType & TileType.CONVEYOR_BELT) != 0;
        }

        public static bool CanBeSwappedByPlayer(TileType tileType)
        {
            // Trapped or frozen tiles are locked; every other value passes, zero included, so
            // callers must check occupancy themselves.
            return !IsTrapped(tileType) && !IsFrozen(tileType);
        }

        public static bool CanBeTeleported(TileType tileType)
        {
            // Teleporting follows exactly the same rule as a player swap, so changing
            // CanBeSwappedByPlayer changes both.
            return CanBeSwappedByPlayer(tileType);
        }

        public static bool CanBeHammered(TileType tileType)
        {
            // Frozen tiles can be hammered even when they carry no clearable flag.
            return IsClearable(tileType) || IsFrozen(tileType);
        }

        public static int ClearClearableFlags(int tileType)
        {
            var result = tileType;
            // Works on a raw int and clears the bits worth 8 and 16, leaving the rest; for example
            // 25 (16 + 8 + 1) becomes 1, and 4 stays 4.
            result &= ~8;
            result &= ~16;
            return result;
        }

        public static string GetStraightPathVisual() {
            return "pathStraight";
        }

        public static string GetStraightConveyorBeltVisual() {
            return "conveyorBeltStraight";
        }

        public static string GetEditorSpriteForTileType(TileType tileType)
        {
            // Spawner wins over path and conveyor belt, which win over the occupancy checks, so a
            // spawner tile shows only the spawn sprite in the editor.
            if (IsSpawner(tileType))
            {
                return "spawn";
            }

            if (IsPath(tileType))
            {
                return GetStraightPathVisual();
            }

            if (IsConveyorBelt(tileType))
            {
                return GetStraightConveyorBeltVisual();
            }

            if (!IsOccupied(tileType))
            {
                return "invalid";
            }

            if (IsNormal(tileType))
            {
                return "normal";
            }

            // An occupied tile without the normal flag gets no editor sprite.
            return string.Empty;
        }

        public static string GetTrappedSpriteForTileType(TileType tileType)
        {
            if (IsTrapped(tileType))
            {
                return "trapped_combined";
            }

            return string.Empty;
        }

        public static string GetOverlayForTileType(TileType tileType)
        {
            // Treehouse beats frozen, which beats trapped, so a frozen trapped tile shows only the
            // ice overlay.
            if (IsTreeHouse(tileType))
            {
                return "door";
            }

            if (IsFrozen(tileType))
            {
                return "ice";
            }

            if (IsTrapped(tileType))
            {
                return "trapped_front";
            }

            return string.Empty;
        }

        public static string GetUnderlayForTileType(TileType tileType)
        {
            if (IsTreeHouse(tileType))
            {
                return "pathDoor";
            }

            // Gel takes precedence over the plain trapped back, and the one-life check runs first,
            // so a tile flagged for both lives shows the one-life gel.
            if (IsOneLifeClearable(tileType))
            {
                if (IsTrapped(tileType))
                {
                    return "gel1_with_trapped_back";
                }

                return "gel1";
            }

            if (IsTwoLifeClearable(tileType))
            {
                if (IsTrapped(tileType))
                {
                    return "gel2_with_trapped_back";
                }

                return "gel2";
            }

            if (IsTrapped(tileType))
            {
                return "trapped_back";
            }

            // Checked last, so a glump spawner that also has gel, a trap or a treehouse shows that
            // layer instead.
            if (IsGlumpSpawner(tileType))
            {
                return "glumpSpawner";
            }

            return string.Empty;
        }

        public static string GetEntrancePortalSpriteNameForIndex(int index)
        {
            // Only indexes 0 to 5 have sprites; any other index, negative ones included, throws.
            switch (index)
            {
                case 0:
                    return "portal_entry1";
                case 1:
                    return "portal_entry2";
                case 2:
                    return "portal_entry3";
                case 3:
                    return "portal_entry4";
                case 4:
                    return "portal_entry5";
                case 5:
                    return "portal_entry6";
                default:
                    throw new System.Exception("Portal Index Not Implemented " + index);
            }
        }

        /// <summary>
        /// Uses the same 0 to 5 range as the entrance sprites, so both lists must grow together.
        /// </summary>
        public static string GetExitPortalSpriteNameForIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return "portal_exit1";
                case 1:
                    return "portal_exit2";
                case 2:
                    return "portal_exit3";
                case 3:
                    return "portal_exit4";
                case 4:
                    return "portal_exit5";
                case 5:
                    return "portal_exit6";
                default:
                    throw new System.Exception("Portal Index Not Implemented " + index);
            }
        }

		public static string GetPathSpriteFor(TileView.PathType pathType) {
			int random = UnityEngine.Random.Range(1, 2);
			// Any path type other than Straight takes the corner sprite prefix.
			return pathType == TileView.PathType.Straight ? "pathStraight" + random : "pathCorner" + random;
		}

		public static string GetConveyorBeltSpriteFor(TileView.ConveyorBeltType pathType, TileView.Orientation orientationFrom, TileView.Orientation orientationTo) {
			string result = string.Empty;

			// A flags test, so a type combining Straight with other bits still counts as straight;
			// only the from orientation is read, with Up or Down giving the vertical sprite and
			// any other value the horizontal one.
			if ((pathType & TileView.ConveyorBeltType.Straight) != 0) {
				// By order from/to doesn't matter for straight paths.
				if (orientationFrom == TileView.Orientation.Up || orientationFrom == TileView.Orientation.Down) {
					result = "River_Vertical";
				}
				else {
					result = "River_horizontal";
				}

			} else {
				// From and to are specific to orientation regarding corners
				TileView.CornerType corner = GetCornerType(orientationFrom, orientationTo);
				// Two corner sprites cover four corners, one per diagonal pair: Right to Down
				// gives TopRight and so River_curve_02, Left to Down gives TopLeft and so
				// River_curve_01; None from a non-corner pair also lands on River_curve_01.
				if (corner == TileView.CornerType.TopRight || corner == TileView.CornerType.BottomLeft) {
					result = "River_curve_02";
				}
				else {
					result = "River_curve_01";
				}
			}

			return result;
		}

		/// <summary>
		/// Direction order matters: Left to Up is BottomLeft but Up to Left is TopRight. Pairs on
		/// one axis, such as Up to Down or Left to Left, match no rule and give None.
		/// </summary>
		public static TileView.CornerType GetCornerType(TileView.Orientation orientationFrom, TileView.Orientation orientationTo) {
			if ( (orientationFrom == TileView.Orientation.Left && orientationTo == TileView.Orientation.Up) ||
			     (orientationFrom == TileView.Orientation.Down && orientationTo == TileView.Orientation.Right)) {
				return TileView.CornerType.BottomLeft;
			}

			if ( (orientationFrom == TileView.Orientation.Right && orientationTo == TileView.Orientation.Up) ||
			     (orientationFrom == TileView.Orientation.Down && orientationTo == TileView.Orientation.Left)) {
				return TileView.CornerType.BottomRight;
			}

			if ( (orientationFrom == TileView.Orientation.Left && orientationTo == TileView.Orientation.Down) ||
			     (orientationFrom == TileView.Orientation.Up && orientationTo == TileView.Orientation.Right)) {
				return TileView.CornerType.TopLeft;
			}

			if ( (orientationFrom == TileView.Orientation.Right && orientationTo == TileView.Orientation.Down) ||
			     (orientationFrom == TileView.Orientation.Up && orientationTo == TileView.Orientation.Left)) {
				return TileView.CornerType.TopRight;
			}

			return TileView.CornerType.None;
		}
    }

}
