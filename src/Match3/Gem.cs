using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// A piece on the board. Gems are compared by reference; the Id (given by the gem factory and
    /// kept by Clone) names them across events and copies. Matching, swapping and activation
    /// rules are virtual so each kind of gem states its own.
    /// </summary>
    public abstract class Gem
    {
        protected Gem(GemColor color, int id)
        {
            Color = color;
            Id = id;
        }

        public int Id { get; private set; }

        public GemColor Color { get; protected set; }

        public abstract GemType Type { get; }

        /// <summary>
        /// The tile holding this gem; kept in step by Tile.Gem's setter only.
        /// </summary>
        public Tile Tile { get; private set; }

        public bool IsOnBoard { get { return Tile != null; } }

        public void SetTile_Internal(Tile tile)
        {
            Tile = tile;
        }

        public abstract Gem Clone();

        /// <summary>
        /// An auto-activating gem counts as a match of its own and is activated by the next
        /// board resolve.
        /// </summary>
        public virtual bool AutoActivates { get; set; }

        public virtual bool CanFall { get { return true; } }

        public virtual bool CannotBeMatched { get { return false; } }

        public virtual bool CanBeShuffled { get { return true; } }

        /// <summary>
        /// Whether clears, activations and the hammer remove this gem.
        /// </summary>
        public virtual bool CanBeDestroyed { get { return true; } }

        public virtual bool CanBeWildCardSwapped { get { return true; } }

        public virtual bool CanBeSwappedWithNothing { get { return false; } }

        /// <summary>
        /// Any swap with this gem is valid, match or not.
        /// </summary>
        public virtual bool IsWildForAllSwaps { get { return false; } }

        /// <summary>
        /// A swap of two such gems is valid without a match (the special-gem combinations).
        /// </summary>
        public virtual bool IsWildForSpecialSwaps { get { return false; } }

        /// <summary>
        /// Whether this gem continues a line started by the other gem. By default gems match by
        /// real colour (COLOR_1..COLOR_6) when both take part in colour matches.
        /// </summary>
        public virtual bool Matches(Gem other)
        {
            return other != null
                && MatchesByColor && other.MatchesByColor
                && !CannotBeMatched && !other.CannotBeMatched
                && IsRealColor(Color)
                && Color == other.Color;
        }

        /// <summary>
        /// False for gems that carry a colour without matching on it (the nuke).
        /// </summary>
        protected virtual bool MatchesByColor { get { return true; } }

        public virtual bool IsSpecialGem()
        {
            return false;
        }

        public virtual bool SendsRemovedEvents()
        {
            return true;
        }

        public virtual void WasInMatch(MatchInfo match)
        {
        }

        /// <summary>
        /// Called on both gems after a player swap (after the special combinations); a gem that
        /// acts on being swapped adds the tiles to clear.
        /// </summary>
        public virtual void WasSwapped(BoardState boardState, Gem swappedWith, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
        }

        /// <summary>
        /// Called on every gem that is matched or hit; special gems add the tiles they clear
        /// (their own included). triggeringGemColor is a real colour only when a swap names one.
        /// </summary>
        public virtual void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
        }

        public static bool IsRealColor(GemColor color)
        {
            return color >= GemColor.COLOR_1 && color <= GemColor.COLOR_6;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Type, Color, Id);
        }
    }
}
