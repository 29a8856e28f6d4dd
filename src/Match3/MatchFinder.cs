/*
 * Finds lines of three or more matching gems that pass through a tile. In each direction it walks
 * outward while neighbours are visible, unfrozen and hold a gem matching the centre gem. It then
 * joins left, centre and right into a row, and up, centre and down into a column. An
 * auto-activating gem that forms no line counts as a match on its own. AreAnyMatchesPresent
 * applies this test to every tile.
 */
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using Match3;
using System;

namespace Match3
{
	public static class MatchFinder
	{
		public static bool AreAnyMatchesPresent( BoardState boardState )
		{
			return boardState.Any( tile => IsMatchPresentAt( boardState, tile.Position ) );
		}

		/// <summary>
		/// Empty tiles never count as a match.
		/// </summary>
		public static bool IsMatchPresentAt( BoardState boardState, CommonTypes.Vector2Int position )
		{
			Tile tile = boardState.GetTileAt( position );
			Gem gemToCheck = tile.Gem;
			if( gemToCheck != null )
			{
				List<List<Tile>> matches = GetAllMatchesAt( boardState, position );
				return matches.Count > 0;
			}

			return false;
		}

		public static List<List<Tile>> GetAllMatchesAt( BoardState boardState, Vector2Int position )
		{
			Direction[] directionValues = Defines.DirectionValues;
			Dictionary< Direction, List<Tile> > matchingTilesPerDirection = 
				new Dictionary<Direction, List<Tile>>( directionValues.Length );
			foreach( Direction entry in directionValues )
			{
				List<Tile> matchesInDirection = GetMatchingTiles( boardState, position, BoardUtils.GetOffsetFromDirection( entry ) );
				matchingTilesPerDirection.Add( entry, matchesInDirection );
			}
			Tile gem = boardState.GetTileAt( position );
			// At most two lines are returned, the row before the column. Each holds the centre
			// tile once, between its two arms.
			List<List<Tile>> returnValue = new List<List<Tile>>( 3 );
			
			List<Tile> horizontalMatches = new List<Tile>();
			horizontalMatches.AddRange( matchingTilesPerDirection[Direction.LEFT] );
			horizontalMatches.Add( gem );
			horizontalMatches.AddRange( matchingTilesPerDirection[Direction.RIGHT] );
			// Example: two matching gems to the left and none to the right make a row of 3, which
			// counts. One matching gem on each side of a column also makes 3.
			if( horizontalMatches.Count >= 3 )
			{
				returnValue.Add( horizontalMatches );
			}

			List<Tile> verticalMatches = new List<Tile>();
			verticalMatches.AddRange( matchingTilesPerDirection[Direction.UP] );
			verticalMatches.Add( gem );
			verticalMatches.AddRange( matchingTilesPerDirection[Direction.DOWN] );
			if( verticalMatches.Count >= 3 )
			{
				returnValue.Add( verticalMatches );
			}

			// With no line, an auto-activating gem is returned as a one-tile match, so it still
			// counts as matched.
			bool isTestGem = gem.HasGem && gem.Gem.AutoActivates;
			if( isTestGem && returnValue.Count == 0 )
				returnValue.Add( new List<Tile>() { gem } );

			return returnValue;
		}

		private static List<Tile> GetMatchingTiles( BoardState boardState, Vector2Int pos, Vector2Int axis )
		{
			List< Tile > toReturn = new List<Tile>( 5 );
			// A frozen centre tile matches nothing in any direction.
			if( TileUtil.IsFrozen( boardState.GetTileAt( pos ).Type ) )
			{
				return toReturn;
			}

			// Only unit steps along one axis are accepted, such as (1,0) or (0,-1). Values like
			// (1,1), (0,0) or (2,0) throw.
			Vector2Int positiveAxis = new Vector2Int( System.Math.Abs(axis.x), System.Math.Abs(axis.y) );
			if( 	( positiveAxis.x != 1 && positiveAxis.y != 1 )
				||	( positiveAxis.x != 0 && positiveAxis.y != 0 ) )
			{
				throw new InvalidOperationException( "Provided non-unit vector." );
			}
			Gem matchGem = null;
			if( boardState.GetTileAt( pos ) != null )
			{
				matchGem = boardState.GetTileAt( pos ).Gem;
				if( null == matchGem )
				{
					return toReturn;
				}
			}
			
			// The walk stops at the first position that is off the board, hidden, frozen or
			// holding a gem that does not match.
			for( var i = pos + axis; boardState.IsValidPosition( i ) && boardState.TileIsVisible( boardState.GetTileAt( i ) ) && GemAtPositionMatchesGem( boardState, i, matchGem ) && !TileUtil.IsFrozen( boardState.GetTileAt( i ).Type ); i += axis)
			{
				toReturn.Add( boardState.GetTileAt( i ) );
			}

			// Arms walked in a negative direction are reversed, so they list the farthest tile
			// first.
			if( axis.x == -1 || axis.y == -1 )
			{
				toReturn.Reverse();
			}

			return toReturn;
		}

		private static bool GemAtPositionMatchesGem( BoardState boardState, Vector2Int position, Gem gem )
		{
			Tile tile = boardState.GetTileAt( position );
			return tile != null && tile.HasGem && tile.Gem.Matches( gem );
		}
	}
}
