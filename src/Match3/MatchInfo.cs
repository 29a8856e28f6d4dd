/*
 * Describes one match: its shape, its gems, and a colour that is either the colour all its gems
 * share or RANDOM_COLOR when they differ. It also chooses which gem of the match is replaced by
 * the special gem the match creates.
 */
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using Match3;

namespace Match3
{
	public class MatchInfo
	{
		public enum MatchType
		{
			NONE,
			LINE,
			T_SHAPE,
			L_SHAPE,
			CROSS_SHAPE
		}

		public int MaxGemLineLength
		{
			get;
			set;
		}

		public List< Gem > 	GemsInMatch
		{
			get; private set;
		}
		public MatchType Type
		{
			get; private set;
		}

		public GemColor MatchColor
		{
			get; private set;
		}
		
		public MatchInfo( MatchType type, List<Gem> gemsInMatch )
		{
			Type = type;
			GemsInMatch = gemsInMatch;
			// First() throws on an empty list, so a match must contain at least one gem.
			GemColor firstGemColor = GemsInMatch.First().Color;
			bool sameColorGems = GemsInMatch.All( x => x.Color == firstGemColor );
			MatchColor = sameColorGems ? firstGemColor : GemColor.RANDOM_COLOR;
		}

		public Gem GetGemToReplaceWithSpecialGem( Random random, Dictionary<Gem, Direction> gemsMovedToMoveDirection, IEnumerable<BoardResolver.SpawnInfo> spawns )
		{
			// A gem the player moved is preferred, as long as no spawn already targets its tile.
			// Otherwise a random gem is chosen from those that are unfrozen and have no spawn.
			Gem movedGem = GemsInMatch.FirstOrDefault( gem => gemsMovedToMoveDirection.ContainsKey( gem ) 
			                                      && !spawns.Any( y => y.TargetTile == gem.Tile ) );
			if( null != movedGem ) 
			{
				return movedGem;
			}
			Gem[] gemsInMatchArray = GemsInMatch.Where( x => !TileUtil.IsFrozen( x.Tile.Type ) && !spawns.Any( y => y.TargetTile == x.Tile ) ).ToArray();
			// If every gem is frozen or already has a spawn, there is no gem to choose and null
			// is returned.
			if( gemsInMatchArray.Length == 0 )
			{
				return null;
			}
			int luckyGem = random.GetNextInt( 0, gemsInMatchArray.Length );
			return gemsInMatchArray[luckyGem];
		}
	}
}
