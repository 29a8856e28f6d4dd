#pragma warning disable 0414

using System;
using System.Linq;
using CommonTypes;
using UnityEngine;

namespace Match3
{
    // <summary>
    // A tile represents a position on the board, it may or may not have a gem at any given time.
    // </summary>
    public class Tile
    {
        private Gem _gem;
        private BoardState _boardState;
        private Tile[] _adjacentTiles;

        public Tile(BoardState boardState, int index, TileType type, Vector2Int position)
        {
            ValidateTileType(type);

            Type = type;
            Index = index;
            Position = position;

            _boardState = boardState;
        }

        public virtual bool CanHoldGems
        {
            // Glump spawners never hold gems, even when the NORMAL bit is set.
            get { return !IsGlumpSpawner && ((this.Type & TileType.NORMAL) != 0); }
        }

        public Gem Gem
        {
            get
            {
                return _gem;
            }
            // Keeps the gem-tile link one-to-one: the incoming gem is first detached from its old
            // tile, then the gem being replaced loses its tile reference.
            set
            {
                // Removing the gem from its previous tile...
                if (value != null && value.Tile != null) { value.Tile.Gem = null; }

                // Without clearing this, the replaced gem would still believe it sits on this
                // tile.
                if (_gem != null) { _gem.SetTile_Internal(null); }

                _gem = value;

                if (_gem != null) { _gem.SetTile_Internal(this); }
            }
        }
        public bool HasGem { get { return _gem != null; } }

        public bool IsSpawnTile { get { return ((this.Type & TileType.SPAWNER) != 0); } }

        public bool StartsGameWithGem { get { return ((this.Type & TileType.START_GAME_WITH_GEM) != 0); } }

        public bool IsGlumpSpawner { get { return ((this.Type & TileType.GLUMP_SPAWNER) != 0); } }

        /// <summary>
        /// Trapped or frozen tiles pin their gem in place whatever the gem itself allows.
        /// </summary>
        public bool GemCanFall { get { return !TileUtil.IsTrapped(Type) && !TileUtil.IsFrozen(Type) && HasGem && Gem.CanFall; } }

        public bool GemCanBeSwappedByPlayer
        {
            get { return TileUtil.CanBeSwappedByPlayer(Type) && HasGem && GemUtils.CanBeSwappedByPlayer(this.Gem.Type); }
        }

        public bool GemCanBeSwappedAutomatically
        {
            get
            {
                return TileUtil.CanBeSwappedByPlayer(Type) && HasGem && GemUtils.CanBeSwappedAutomatically(Gem.Type);
            }
        }

        public bool GemCanBeShuffled { get { return !TileUtil.IsTrapped(Type) && !TileUtil.IsFrozen(Type) && HasGem && Gem.CanBeShuffled; } }


        public bool IsTrapped { get { return ((this.Type & TileType.TRAPPED) != 0); } }

        public int ClearableLives
        {
            get
            {
                // The two-lives flag wins when both lives flags are set.
                if ((this.Type & TileType.CLEARABLE_WITH_TWO_LIVES) != 0) 
                { 
                    return 2; 
                }
                else if ((this.Type & TileType.CLEARABLE_WITH_ONE_LIFE) != 0) 
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public PortalData EntrancePortal { get; set; }

        public PortalData ExitPortal { get; set; }

        public bool HasEntrancePortal { get { return EntrancePortal != null; } }

       

        public TileType Type { get; private set; }

        public Vector2Int Position { get; private set; }

        public Tile Left { get { return GetRelativeTile(BoardUtils.GetOffsetFromDirection(Direction.LEFT)); } }

        public Tile Right { get { return GetRelativeTile(BoardUtils.GetOffsetFromDirection(Direction.RIGHT)); } }

        public Tile Up { get { return GetRelativeTile(BoardUtils.GetOffsetFromDirection(Direction.UP)); } }

        public Tile Down { get { return GetRelativeTile(BoardUtils.GetOffsetFromDirection(Direction.DOWN)); } }

        public Tile GetRelativeTile(Vector2Int offset)
        {
            Vector2Int relativePosition = Position + offset;
            // This result is discarded; only the check on the next line affects what is returned.
            _boardState.IsValidPosition(relativePosition);
            return _boardState.IsValidPosition(relativePosition) ? _boardState.GetTileAt(relativePosition) : null;
        }

        public Tile[] AdjacentTiles
        {
            get
            {
                // Computed once and cached, in the order Up, Down, Left, Right with off-board
                // neighbours dropped; later changes to the board layout are not reflected.
                return _adjacentTiles ?? (_adjacentTiles = (new[] { Up, Down, Left, Right }).Where(tile => tile != null).ToArray());
            }
        }

        public Tile GetRelativeTile(Direction direction)
        {
            switch (direction)
            {
                case Direction.UP:
                    return Up;
                case Direction.DOWN:
                    return Down;
                case Direction.LEFT:
                    return Left;
                case Direction.RIGHT:
                    return Right;
            }

            throw new InvalidOperationException("Getting relative tile with invalid direction " + direction);
        }

        public int Index { get; private set; }

        public Tile Clone(BoardState newBoardState)
        {
            // Tile flags are copied at their current values, so freeze, trap and lives damage
            // carry over; portals and the cached neighbours are not copied.
            Tile clone = new Tile(newBoardState, Index, Type, Position);
            if (this.Gem != null)
            {
                Gem gemClone = this.Gem.Clone();
                clone.Gem = gemClone;
            }
            return clone;
        }

        #region Logic

        /// <summary>
        /// START_GAME_WITH_GEM and SPAWNER both require NORMAL; any other combination throws at
        /// construction.
        /// </summary>
        private static void ValidateTileType(TileType type)
        {
            if (((type & TileType.START_GAME_WITH_GEM) != 0) && ((type & TileType.NORMAL) == 0))
            {
                throw new InvalidOperationException("Invalid tile type - START_GAME_WITH_GEM can only be set when NORMAL is");
            }

            if (((type & TileType.SPAWNER) != 0) && ((type & TileType.NORMAL) == 0))
            {
                throw new InvalidOperationException("Invalid tile type - SPAWNER can only be set when NORMAL is");
            }
        }

        // A tile's gem can be damaged if the tile is not trapped/frozen
        public bool GemCanBeDamaged()
        {
            return !TileUtil.IsTrapped(Type) && !TileUtil.IsFrozen(Type);
        }

        // A tile is a spawner and able to spawn if its TileType has a spawner bit flipped, has the ability to hold gems, and does not currently have a gem
        public bool IsSpawnerAndAbleToSpawn
        {
            get
            {
                // NOTE: If you remove this assumption, you'll need to change the logic for spawning gems, because right now it's assuming the exit isnt a valid
                // spawning position if it's an entrance.
                if (IsSpawnTile && ExitPortal != null)
                {
                    throw new InvalidOperationException("We don't currently support exit portals being spawners.");
                }

                return IsSpawnTile && CanHoldGems && !HasGem;
            }
        }

        /// <summary>
        /// Steps lives down one at a time: two lives becomes one, one becomes none, and a tile with
        /// no lives flag is left unchanged.
        /// </summary>
        public void ApplyDamage()
        {
            if ((Type & TileType.CLEARABLE_WITH_TWO_LIVES) != 0)
            {
                // XOR is safe here only because the bit was just confirmed to be set; without that
                // check it would set the flag instead.
                Type = Type ^ TileType.CLEARABLE_WITH_TWO_LIVES;
                Type = Type | TileType.CLEARABLE_WITH_ONE_LIFE;
            }
            else if ((Type & TileType.CLEARABLE_WITH_ONE_LIFE) != 0)
            {
                Type = Type ^ TileType.CLEARABLE_WITH_ONE_LIFE;
            }
        }

        // If the tile is frozen, it will become unfrozen.
        public bool UnfreezeTileIfFrozen()
        {
            if ((Type & TileType.FROZEN) != 0)
            {
                Type = Type ^ TileType.FROZEN;
                return true;
            }
            return false;
        }

        // If the tile is currently trapped, it will become untrapped.  
        // Returns true if there was an untrap, otherwise returns false
        public bool UntrapTileIfTrapped()
        {
            if ((Type & TileType.TRAPPED) != 0)
            {
                Type = Type ^ TileType.TRAPPED;
                return true;
            }
            return false;
        }

        // Whenever a gem is in a match (the head or tail of the swap, not the gems that fall into place after the 
        // match is removed).
        public void WasInMatch()
        {
            ReleaseTrap();
        }

        public void ReleaseTrap()
        {
            if ((Type & TileType.TRAPPED) != 0)
            {
                Type = Type ^ TileType.TRAPPED;
            }
        }

        /// <summary>
        /// True when a gem could still drop into this tile: the nearest gem above can fall, or an
        /// empty run upward reaches a spawn tile.
        /// </summary>
        public bool HasUnsupportedGemAbove()
        {
            if (Up == null || !Up.CanHoldGems)
            {
                return false;
            }

            if (Up.HasGem)
            {
                return Up.GemCanFall;
            }
            else if (Up.IsSpawnTile) // Tiles that spawn gems are unsupported
            {
                return true;
            }
            else // Recursively check up the column to see if a gem could fall into our position
            {
                return Up.HasUnsupportedGemAbove();
            }
        }

        /// <summary>
        /// Walks downward until it finds a gem that cannot fall, a tile that cannot hold gems or
        /// the board edge; an empty tile below means this one is unsupported.
        /// </summary>
        public bool IsSupported()
        {
            if (Down == null || !Down.CanHoldGems)
            {
                return true;
            }

            if (Down.HasGem && !Down.GemCanFall)
            {
                return true;
            }
            else if (!Down.HasGem)
            {
                return false;
            }
            else
            {
                return Down.IsSupported();
            }
        }

        /// <summary>
        /// Stable only if no tile from here downward is both unsupported and holding a gem that can
        /// fall.
        /// </summary>
        public bool ColumnBelowIsStable()
        {
            if (IsSupported()) { return true; }

            // If we have a gem which can fall, the column is not stable
            if (GemCanFall) { return false; }

            if (Down != null)
            {
                return Down.ColumnBelowIsStable();
            }
            else
            {
                return true;
            }
        }

        public void Freeze()
        {
            Type |= TileType.FROZEN;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Position, _gem);
        }


        // Hack to allow us to continually add rows as needed for the preview.
        public void RemoveSpawner()
        {
            // Guard keeps the XOR from setting SPAWNER on a tile that never had it.
            if ((Type & TileType.SPAWNER) != 0) 
            { 
                Type = Type ^ TileType.SPAWNER; 
            }
        }


        // Hack for adding extra spawners when you hit the Spawn Tile powerup
        public void MakeSpawner()
        {
            Type = Type | TileType.SPAWNER;
        }

        #endregion

        #region PortalData

        public class PortalData
        {
            public PortalData(Tile other, int portalIndex)
            {
                Other = other;
                PortalIndex = portalIndex;
            }

            public Tile Other { get; set; }

            public int PortalIndex { get; set; }
        }

        #endregion
    }
}
