/*
 * Board event listing the possible matches found on the board.
 */
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
    public class NewPossibleMatchesEvent : BoardChangedEvent
    {
        public NewPossibleMatchesEvent(IEnumerable<PossibleMatchInfo> possibleMatchInfo)
        {
            // ToList snapshots the sequence and AsReadOnly wraps it, so writes through
            // PossibleMatches throw NotSupportedException; a null input throws here.
            PossibleMatches = possibleMatchInfo.ToList().AsReadOnly();
        }

        public IList<PossibleMatchInfo> PossibleMatches { get; private set; }

        public override string ToString()
        {
            return "New possible matches (" + PossibleMatches.Count + ")";
        }
    }
}
