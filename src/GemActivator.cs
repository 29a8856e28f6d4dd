/*
 * Resolves a chain of special-gem activations in rounds, up to 30. Each round activates the given
 * gems, damages every tile they reach and fires the queued spawns; it then repeats with any new
 * special gems those hits reached. The caller's spawns, tilesToClearAdjacentTo and gemsToActivate
 * are worked on directly, and the two lists are cleared before each further round. Dig target gems
 * are held out of the per-round damage and get one extra hit after the loop. The swap's cause and
 * damage apply only in the first round, and only to tiles of the initial gems and tiles without a
 * gem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;

public class GemActivator
{
	/// <summary>
	/// A missing, frozen or trapped tile stops its gem from going off, both when it is activated
	/// directly and when it is picked up in a chain.
	/// </summary>
	private static bool DoesTileAllowSpecialGemToActivate( Tile tile )
	{
		if( tile == null || TileUtil.IsFrozen(tile.Type) || TileUtil.IsTrapped(tile.Type) ) {
			return false;
		}

		return true;
	}

	public static void ActivateGems(
	HashSet<Gem> gemsToActivate,
	HashSet<Tile> tilesToClearFromSwap,
	List<BoardResolver.SpawnInfo> spawns,
	GemRemovedEvent.CauseOfRemoval cause,
	int damage,
	List<Tile> tilesToClearAdjacentTo,
	EventHub eventHub,
	IGemFactory gemFactory,
	BoardState boardState
	)
	{
		HashSet<Gem> secondDamageActivation = new HashSet<Gem>();
		HashSet<Tile> clearedTowers = new HashSet<Tile>();
		HashSet<Tile> tilesWithInitialActivations = new HashSet<Tile>();
		foreach ( Gem gemToActivate in gemsToActivate )
		{
			tilesWithInitialActivations.Add( gemToActivate.Tile );
		}
		
		// Caps the chain so that gems which keep reaching each other cannot loop forever.
		const int Max_Activation_Attempts = 30;
		
		HashSet< Tile > tilesToClear = new HashSet<Tile>( tilesToClearFromSwap );
		for( int clearTilesIndex = 0; clearTilesIndex < Max_Activation_Attempts; ++clearTilesIndex )
		{
			HashSet<Gem> specialGemsActivated = new HashSet<Gem>();
			
			// clearedTowers holds the tiles that got a spawn in the previous round, so a gem just
			// placed there is not activated in the same chain.
			foreach( Gem gemThatCanActivate in gemsToActivate )
			{
				// Skip gems on same tile as special gems
				if( clearedTowers.Contains( gemThatCanActivate.Tile ) || GemUtils.IsBlocker( gemThatCanActivate.Type ) || !DoesTileAllowSpecialGemToActivate( gemThatCanActivate.Tile ) )
				{
					continue;
				}
				
				HashSet< Tile > tilesToCheckForDamage = new HashSet<Tile>();
				
				gemThatCanActivate.Activate( GemColor.RANDOM_COLOR, boardState, tilesToCheckForDamage, tilesToClearAdjacentTo, eventHub );
				tilesToClear.UnionWith( tilesToCheckForDamage );
				
				foreach( Tile tile in tilesToClear )
				{
					Gem gemOnTile = tile.Gem;
					// A special gem reached by this activation waits for the next round instead of
					// firing now. Gems already in this round's set are excluded so they do not
					// fire twice.
					if( gemOnTile != null && DoesTileAllowSpecialGemToActivate( tile ) && gemOnTile.IsSpecialGem() && !gemsToActivate.Contains( gemOnTile ) )
					{
						specialGemsActivated.Add( gemOnTile );
					}
					
					if( gemOnTile != null && gemOnTile is DigTargetGem )
					{
						secondDamageActivation.Add(gemOnTile);
					}
				}
				
				// Dig targets taken out here get no damage during the rounds. They were collected
				// in secondDamageActivation and are hit once after the loop.
				tilesToClear.RemoveWhere( tile => tile.Gem is DigTargetGem );
				
			}

			// Tiles whose special gem fires next round are not damaged now, so that gem survives
			// to be activated.
			tilesToClear.RemoveWhere( tile => specialGemsActivated.Contains( tile.Gem ) && !gemsToActivate.Contains( tile.Gem ) );

			foreach( Tile tile in tilesToClear )
			{
				// A spawn aimed at this tile is passed to the damage call and removed from the
				// list, so the loop below only fires spawns aimed at other tiles.
				BoardResolver.SpawnInfo spawnOfCorrectType = spawns.FirstOrDefault( sI => sI.TargetTile == tile );
				if( spawnOfCorrectType != null )
				{
					spawns.Remove( spawnOfCorrectType );
				}
				
				GemRemovedEvent.CauseOfRemoval causeOfDamage = GemRemovedEvent.CauseOfRemoval.SpecialGemAction;
				int damagePerActivation = 1;

				bool isNotGemTile = !tile.HasGem;

				// Example: in round 0 a swap with damage 2 hits the swapped gem's tile with the
				// swap cause and 2, while a neighbour reached by its blast gets SpecialGemAction
				// and 1. From round 1 on, every tile gets 1.
				if( clearTilesIndex == 0 )
				{
					if( tilesWithInitialActivations.Contains(tile) || isNotGemTile )
					{
						causeOfDamage = cause;
						damagePerActivation = damage;
					}
				}
				
				BoardDamager.DamageGemAndTile( boardState, tile, causeOfDamage, damagePerActivation, gemFactory, eventHub, null, spawnOfCorrectType );
			}

			BoardDamager.DamageAdjacentGems( boardState, tilesToClearAdjacentTo, gemFactory, eventHub );
			BoardDamager.DamageAdjacentTiles( boardState, tilesToClearAdjacentTo, eventHub );

			clearedTowers.Clear();
			foreach( BoardResolver.SpawnInfo spawnInfo in spawns )
			{
				spawnInfo.Spawn( eventHub );
				clearedTowers.Add( spawnInfo.TargetTile );
			}

			eventHub.EndFrame( null, 2 );

			// The loop ends as soon as a round reaches no new special gem.
			if( 0 == specialGemsActivated.Count )
			{
				break;
			}

			gemsToActivate = specialGemsActivated;
			
			spawns.Clear();
			tilesToClear.Clear();
			tilesToClearAdjacentTo.Clear();
		}

		// Each dig target gem collected during the rounds takes one more hit of 1 on its current
		// tile.
		foreach(Gem stopASecondDig in secondDamageActivation)
		{
			BoardDamager.DamageGemAndTile( boardState, stopASecondDig.Tile, GemRemovedEvent.CauseOfRemoval.SpecialGemAction, 1, gemFactory, eventHub, null, null ); 
		}
	}
}
