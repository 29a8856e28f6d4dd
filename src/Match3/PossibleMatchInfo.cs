/*
 * Snapshot of one possible match: the movable gem, all gems in the match, a direction and a
 * length. The constructor turns gems into GemInfo snapshots, and the equality and hash members
 * compare these four fields, with gem order significant.
 */
using System.Collections.Generic;
using System.Linq;
using CommonTypes;

namespace Match3
{
    public class PossibleMatchInfo
    {
        public PossibleMatchInfo(Gem moveableGem, IEnumerable<Gem> allGemsInMatch, Direction direction, int matchLength)
        {
            MoveableGem = new GemInfo(moveableGem);
            // ToList then AsReadOnly fixes the list, so writes through AllGems throw
            // NotSupportedException.
            AllGems = allGemsInMatch.Select(g => new GemInfo(g)).ToList().AsReadOnly();
            Direction = direction;
            MatchLength = matchLength;
        }

        public GemInfo MoveableGem { get; private set; }
        public IList<GemInfo> AllGems { get; private set; }
        public Direction Direction { get; private set; }
        public int MatchLength { get; private set; }

        public override string ToString()
        {
            return "Moveable gem: " + MoveableGem.GemRef + " @ " + MoveableGem.Position + " direction: " + Direction;
        }

        public override bool Equals(object o)
        {
            if (ReferenceEquals(null, o))
            {
                return false;
            }

            if (ReferenceEquals(this, o))
            {
                return true;
            }

            // This is an exact type check, so an instance of a derived class never equals a
            // PossibleMatchInfo here.
            if (o.GetType() != typeof(PossibleMatchInfo))
            {
                return false;
            }

            return Equals((PossibleMatchInfo)o);
        }

        public bool Equals(PossibleMatchInfo other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Gems must match in the same order; the same gems in a different order are unequal.
            return Equals(other.MoveableGem, MoveableGem) && other.AllGems.SequenceEqual(AllGems) && Equals(other.Direction, Direction) && other.MatchLength == MatchLength;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing in a checked
            // build.
            unchecked
            {
                int result = MoveableGem != null ? MoveableGem.GetHashCode() : 0;
                // AllGems hashes by its elements in order, matching the ordered comparison in Equals.
                result = (result * 397) ^ (AllGems != null ? AllGems.Aggregate(0, (h, g) => unchecked(h * 31 + (g != null ? g.GetHashCode() : 0))) : 0);
                // Each field folds in as result*397 XOR field: a MoveableGem hash of 1 and a gem
                // fold of 65 give 397 ^ 65 = 460 before this step.
                result = (result * 397) ^ Direction.GetHashCode();
                result = (result * 397) ^ MatchLength;
                return result;
            }
        }
    }
}
