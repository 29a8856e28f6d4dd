/*
 * Runs the end-of-level hero mode. All visible special gems are detonated and the board is
 * resolved; then one random normal or special gem is removed per remaining turn, and the board is
 * resolved again. The number of remaining turns also sets the tier, and the tier sets the removal
 * cause reported for each gem. Events go out in a fixed order: the start event, one removal event
 * per gem, then the end event, with board resolution before and after the removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;

namespace Match3
{
	public class HeroModeController
	{
		public enum HeroModeTier
		{
			TIER_1 = 0,
			TIER_2 = 1,
			TIER_3 = 2
		}

		/// <summary>
		/// Tier thresholds by remaining turns: 0 to 2 give tier 1, 3 to 5 give tier 2, and 6 or
		/// more give tier 3.
		/// </summary>
		private const int TIER_2_TURNS = 3;
		private const int TIER_3_TURNS = 6;

		private BoardState _boardState;
		private EventHub _eventHub;
		private IGemFactory _gemFactory;
		private GemSpawner _gemSpawner;
		private Random _random;
		private int _remainingGemsToDestroy;

		public HeroModeController( BoardState boardState, EventHub eventHub, IGemFactory gemFactory, GemSpawner gemSpawner, Random random )
		{
			_boardState = boardState;
			_eventHub = eventHub;
			_gemFactory = gemFactory;
			_gemSpawner = gemSpawner;
			_random = random;
		}

		public void Activate( int remainingTurns )
		{
			// Each remaining turn is worth one gem to remove.
			_remainingGemsToDestroy = remainingTurns;

			BoardResolver boardResolver = new BoardResolver( _boardState, _gemSpawner, _gemFactory, _eventHub, _random );
			
			DetonateSpecialGems();
			// This resolve runs before the random picks, so gems are chosen from the board as it
			// stands after the detonations are resolved.
			boardResolver.Resolve( new Dictionary<Gem, CommonTypes.Direction>() );

			HeroModeTier tier = HeroModeTier.TIER_1;
			GemRemovedEvent.CauseOfRemoval cause = GemRemovedEvent.CauseOfRemoval.HeroMode1;

			if( remainingTurns >= TIER_2_TURNS )
			{
				tier = HeroModeTier.TIER_2;
				cause = GemRemovedEvent.CauseOfRemoval.HeroMode2;
			}
			if( remainingTurns >= TIER_3_TURNS )
			{
				tier = HeroModeTier.TIER_3;
				cause = GemRemovedEvent.CauseOfRemoval.HeroMode3;
			}

			_eventHub.EmitEventAndEndFrame( new HeroModeStartedEvent( tier ), 2 );
			List<Gem> gemsToDestroy = new List<Gem>();
			gemsToDestroy.AddRange( DestroyRandomGems() );
			foreach( Gem gem in gemsToDestroy )
			{
				// Emit the removal event here to ensure it's applied before
				// the new gems are dropped into the board.
				_eventHub.EmitEventAndEndFrame( new GemRemovedEvent( gem, cause, null ), 2 );
				// The tile is cleared only after its removal event is emitted, leaving it empty
				// for the following Resolve.
				gem.Tile.Gem = null;
			}


			boardResolver.Resolve( new Dictionary<Gem, CommonTypes.Direction>() );
			_eventHub.EmitEventAndEndFrame( new HeroModeEndedEvent(), 2 );
		}

		private void DetonateSpecialGems()
		{
			List< Tile > tilesToClear = new List< Tile >();
			List< Tile > tilesToClearAdjacentTo = new List<Tile>();
			foreach( Tile tile in _boardState.VisibleTiles )
			{
				// Activations only add to the shared lists. The damage they gather is applied
				// after every special gem has been activated.
				if( tile.HasGem && tile.Gem.IsSpecialGem() )
				{
					tile.Gem.Activate( GemColor.RANDOM_COLOR, _boardState, tilesToClear, tilesToClearAdjacentTo, _eventHub );
				}
			}

			// Tiles whose gem is already gone are skipped.
			foreach( Tile tile in tilesToClear.Where( tile => tile.Gem != null ) )
			{
				BoardDamager.DamageGemAndTile( _boardState, tile, GemRemovedEvent.CauseOfRemoval.SpecialGemAction, 1, _gemFactory, _eventHub, null, null );
			}

			BoardDamager.DamageAdjacentGems( _boardState, tilesToClearAdjacentTo, _gemFactory, _eventHub );
			BoardDamager.DamageAdjacentTiles( _boardState, tilesToClearAdjacentTo, _eventHub );

			_eventHub.EndFrame( null, 2 );
		}

		private List<Gem> DestroyRandomGems()
		{
			int remainingGemsToDestroy = _remainingGemsToDestroy;
			List< Tile > randomTiles = new List<Tile>();
			// Only tiles that hold a normal or special gem can be picked.
			List< Tile > availableTiles = _boardState.VisibleTiles.Where( tile => tile.HasGem && ( tile.Gem.Type == GemType.NORMAL || tile.Gem.IsSpecialGem() ) ).ToList();
			// Picks are made without replacement, because each chosen tile is removed from the
			// candidates. The loop stops early when candidates run out: 8 turns with 5 candidate
			// tiles removes 5 gems.
			while( remainingGemsToDestroy > 0 && availableTiles.Count > 0 )
			{
				int randomIndex = _random.GetNextInt( 0, availableTiles.Count() );
				randomTiles.Add( availableTiles[randomIndex] );
				availableTiles.Remove( availableTiles[randomIndex] );
				remainingGemsToDestroy --;
			}
			
			List< Gem > gemsToDestroy = new List<Gem>();
			foreach( Tile tile in randomTiles )
			{
				Gem gem = tile.Gem;
				gemsToDestroy.Add( gem );
			}
			
			// Sorting by column orders removals from left to right. Gems in the same column
			// compare equal, and their relative order is not fixed by List.Sort.
			gemsToDestroy.Sort( HorizontalComparison );
			return gemsToDestroy;
		}
		
		private int HorizontalComparison( Gem a, Gem b )
		{
			if( a.Tile.Position.x > b.Tile.Position.x )
				return 1;
			else if( a.Tile.Position.x < b.Tile.Position.x )
				return -1;
			
			return 0;
		}
	}
}
