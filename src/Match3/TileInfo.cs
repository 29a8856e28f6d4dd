/*
 * Copies a tile's reference, type, position and portal details into plain settable properties, so
 * the record stays as it was even after the tile changes. The parameterless constructor leaves
 * every value at its default except PortalIndex.
 */
using System;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// Snapshot of a tile taken at construction, for events and recorded board states.
    /// PortalIndex is -1 when the tile has no portal.
    /// </summary>
    [Serializable]
    public class TileInfo
    {
        public TileInfo()
        {
            // Set here so a snapshot built without a tile reads as having no portal rather than
            // holding the int default 0.
            PortalIndex = -1;
        }

        public TileInfo(Tile tile)
        {
            TileRef = new TileRef(tile);
            Type = tile.Type;
            Position = tile.Position;
            IsEntrancePortal = tile.EntrancePortal != null;
            IsExitPortal = tile.ExitPortal != null;
            // A tile with both portals records only the entrance portal's index.
            if (tile.EntrancePortal != null)
            {
                PortalIndex = tile.EntrancePortal.PortalIndex;
            }
            else if (tile.ExitPortal != null)
            {
                PortalIndex = tile.ExitPortal.PortalIndex;
            }
            else
            {
                PortalIndex = -1;
            }
        }

        public TileRef TileRef { get; set; }

        public TileType Type { get; set; }

        public Vector2Int Position { get; set; }

        public bool IsEntrancePortal { get; set; }

        public bool IsExitPortal { get; set; }

        public int PortalIndex { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} at {2}", TileRef, Type, Position);
        }
    }
}
