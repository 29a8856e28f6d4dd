/*
 * Lists every move a player could make next. For each visible gem and each of its four neighbours,
 * it swaps the two gems in place, asks MatchFinder for matches at the neighbour's tile, then swaps
 * them back. Each move that gives a result is stored with the gem, the direction and the number of
 * distinct gems matched, and the list can be sent out as an event. Update rebuilds the list from
 * scratch, so it must run after the board changes and before the list is read or emitted.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using CommonTypes;

namespace Match3
{
	public class PossibleMatches : IEnumerable< PossibleMatchInfo >
	{
		private readonly BoardState 	_boardState;
		private readonly EventHub		_eventHub;
		public List< PossibleMatchInfo >	_possibleMatches = new List<PossibleMatchInfo>();

		public PossibleMatches( BoardState boardState, EventHub eventHub )
		{
			_eventHub = eventHub;
			_boardState = boardState;
		}
		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public PossibleMatches Clone( BoardState newBoardState, EventHub newEventHub )
		{
			// The clone gets its own list, filled with the current entries.
			return new PossibleMatches( newBoardState, newEventHub ){ _possibleMatches = _possibleMatches.ToList() };
		}

		public void Update()
		{
			_possibleMatches.Clear();
			Direction[] directions = new Direction[] { Direction.LEFT, Direction.UP, Direction.RIGHT, Direction.DOWN };
			foreach( Tile tile in _boardState.VisibleTiles) {
				if( !tile.HasGem ) {
					continue;
				}
					
				Gem myGem = tile.Gem;
				Vector2Int toTestTileOffset = Vector2Int.Left;
				foreach( Direction direction in directions )
				{
					Tile testTile = tile.GetRelativeTile( toTestTileOffset );
					toTestTileOffset = toTestTileOffset.RotateClockwise90Degrees();
					// A move is recorded only if both tiles allow player swaps and the neighbour
					// exists and is visible.
					if( testTile == null || !_boardState.TileIsVisible( testTile ) || !testTile.GemCanBeSwappedByPlayer || !tile.GemCanBeSwappedByPlayer )
					{
						continue;
					}

					List<List<Tile>> allMatches = new List<List<Tile>>();
					// A pair valid for a wild swap counts as a move even when it forms no line.
					if( SwapFinder.IsValidForWildSwaps( tile, testTile ) )
					{
						allMatches.Add( new List<Tile>() { tile, testTile } );
					}

					Gem testGem = testTile.Gem;
					// This swap edits the shared board, so the gems must be put back before the
					// next direction is tested.
					tile.Gem = testGem;
					testTile.Gem = myGem;

					allMatches.AddRange( MatchFinder.GetAllMatchesAt( _boardState, testTile.Position ) );
					HashSet< Gem > resultMatch = null;
					if( allMatches.Count != 0 )
					{
						// The set drops duplicates, so a gem that is in both a row and a column is
						// counted once.
						resultMatch = new HashSet<Gem>( allMatches.SelectMany( x=>x.Select(y=>y.Gem) ).ToList() );
					}

					tile.Gem = myGem;
					testTile.Gem = testGem;

					// Recorded after the gems are back, so MoveableGem holds the gem's own position
					// (callers swap it with the neighbour in Direction).
					if( resultMatch != null )
					{
						_possibleMatches.Add( new PossibleMatchInfo( myGem,  resultMatch, direction, resultMatch.Count ) );
					}
				}
			}
		}

		public void EmitNewPossibleMatchesEvent()
		{
			_eventHub.EmitEventAndEndFrame( new NewPossibleMatchesEvent( _possibleMatches ), 2 );
		}

		public IEnumerator< PossibleMatchInfo > GetEnumerator()
		{
			return _possibleMatches.GetEnumerator();
		}
	}
}
