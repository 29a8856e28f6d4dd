/*
 * Records a reshuffle of the board and the reason for it, plus whether to animate it. For each gem
 * that moved, it keeps the old and new position. For each gem swapped out, it keeps the GemInfo of
 * the gem that took its place. ToString renders a header with the move count, then one line per
 * move and one per replacement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonTypes;

namespace Match3
{
	public class BoardReshuffledEvent : BoardChangedEvent
	{
        /// <summary>
        /// Holds one moved gem's positions before and after the reshuffle, as the values in
        /// GemMoveInfos.
        /// </summary>
        public class GemMoveInformation
        {
            public GemMoveInformation(Vector2Int oldPosition, Vector2Int newPosition)
            {
                OldPosition = oldPosition;
                NewPosition = newPosition;
            }

            public Vector2Int OldPosition { get; set; }

            public Vector2Int NewPosition { get; set; }
        }

        /// <summary>
        /// Both dictionaries are stored by reference, so later changes by the caller show through.
        /// ToString needs both to be non-null.
        /// </summary>
        public BoardReshuffledEvent (Dictionary<GemRef, GemMoveInformation> gemMoveInformation, 
			Dictionary<GemRef, GemInfo> gemReplacedInformation, 
			ReasonForReshuffle shuffleReason,
			bool animateReshuffle)
		{
			GemMoveInfos = gemMoveInformation;
			ShuffleReason = shuffleReason;
			GemReplacedInfos = gemReplacedInformation;
			AnimateReshuffle = animateReshuffle;

		}

        public enum ReasonForReshuffle
        {
            NO_VALID_MOVES,
            SHUFFLE_BOOST,
            REBALANCE
		}

		public ReasonForReshuffle ShuffleReason { get; private set; }

		public Dictionary<GemRef, GemMoveInformation> GemMoveInfos { get; private set; }

		/// <summary>
		/// Keyed by the gem that was removed; each value describes the gem that replaced it.
		/// </summary>
		public Dictionary<GemRef, GemInfo> GemReplacedInfos { get; private set; }

		public bool AnimateReshuffle { get; private set; }

        public override string ToString()
		{

            StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendLine("Board reshuffled (" + GemMoveInfos.Count + " moves)");

            foreach (KeyValuePair<GemRef, GemMoveInformation> pair in GemMoveInfos) {
				GemMoveInformation move = pair.Value;
				stringBuilder.AppendLine("Gem " + pair.Key.Id + " move from " + move.OldPosition.ToString() + " to " + move.NewPosition.ToString());
            }

			foreach(KeyValuePair<GemRef, GemInfo> pair in GemReplacedInfos) {
				GemRef oldGem = pair.Key;
				GemInfo newGem = pair.Value;
				stringBuilder.AppendLine("Gem " + oldGem.Id + " replaced by gem " + newGem.GemRef.Id + " (colour " + newGem.Color + ", type " + newGem.Type + ")");
			}
			// TrimEnd drops the newline left by the last AppendLine. With no moves and no
			// replacements, the result is the header line alone.
			return stringBuilder.ToString().TrimEnd();
		}
    }
}
