/*
 * Records one match: its type, chain index and color. For each matched gem it also keeps a
 * reference, the gem's type and its tile position, all in the order of the given list.
 * ScoreController scores it by gem count and chain.
 */
using CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
	public class GemsMatchedEvent : BoardChangedEvent
	{
		public GemsMatchedEvent(MatchInfo.MatchType matchType, List<Gem> gems, int chainIndex, GemColor gemColor) {
			MatchType = matchType;
			List<GemRef> gemRefs = new List<GemRef>(gems.Count);
			List<GemType> gemTypes = new List<GemType>(gems.Count);
			GemPositions = new List<Vector2Int>(gems.Count);

			// Every gem must be on a tile, since Tile.Position is read without a check.
			foreach (Gem gem in gems) {
				gemRefs.Add(new GemRef(gem));
				gemTypes.Add(gem.Type);
				GemPositions.Add(gem.Tile.Position);
			}

			// Gems and GemTypes are exposed as read-only wrappers. GemPositions stays a mutable
			// List, which ScoreController averages into the position it reports with the score.
			Gems = gemRefs.AsReadOnly();
			GemTypes = gemTypes.AsReadOnly();
			ChainIndex = chainIndex;
			GemColor = gemColor;
		}

		public MatchInfo.MatchType MatchType { get; private set; }

		public List<Vector2Int> GemPositions { get; private set; }

		public System.Collections.Generic.IList<GemRef> Gems { get; private set; }

		public System.Collections.Generic.IList<GemType> GemTypes { get; private set; }

		public int ChainIndex { get; private set; }

		public GemColor GemColor { get; private set; }

		public override string ToString()
		{
			return string.Format(@"Match type: {0}, contains: {1}", MatchType,
			                     string.Join(",", GemPositions.Select(x => x.ToString()).ToArray()));
		}
	}
}
