using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
    /// <summary>
    /// Stateless helpers that apply match and activation damage to gems and tiles and report every
    /// change through the event hub, so listeners see removals in the order the board changes.
    /// </summary>
    public static class BoardDamager
    {
        /// <summary>
        /// Adjacent gems can be Blockers or "breakouts", where for example a Bear might not match, but is damaged by a
        /// nearby gem being matched, or in a power match situation (ie, activated).
        /// This finds all adjacent tiles with any kind of gem that is one of these "breakout" gem types, and damages them.
        /// </summary>
        /// <param name="boardState">Board State</param>
        /// <param name="matchTiles">The gems that are being matched or activated</param>
        /// <param name="gemFactory">Gem Factory</param>
        /// <param name="eventHub">Event hub</param>
        public static void DamageAdjacentGems(BoardState boardState, IEnumerable<Tile> matchTiles, IGemFactory gemFactory, EventHub eventHub)
        {
            List<Tile> adjacentTiles = boardState.GetAdjacentTilesForCollectionOfTiles(matchTiles);

            // Only occupied tiles are passed on, since DamageGem reads the gem's tile and type and
            // would fail on a null gem.
            IEnumerable<Tile> adjacentTilesWeCanDamage = adjacentTiles.Where(adjacentTile => adjacentTile.Gem != null);

            foreach (Tile adjacentTile in adjacentTilesWeCanDamage)
            {
                // Each adjacent gem takes exactly 1 damage per call, however many match tiles
                // touch it; gem types that DamageGem does not handle are left alone.
                DamageGem(adjacentTile.Gem, GemRemovedEvent.CauseOfRemoval.BlockerAdjacentToMatch, 1, boardState, matchTiles, gemFactory, eventHub);
            }
        }

        /// <summary>
        /// This will damage tile and unfreeze it, if any of those are valid. Currently, the only case checked is 
        /// that gems adjacent to a match will damage frozen tiles.
        /// </summary>
        /// <param name="boardState">Board State</param>
        /// <param name="tiles">Tiles that are being matched or activated</param>
        /// <param name="eventHub">Event hub</param>
        public static void DamageAdjacentTiles(BoardState boardState, IEnumerable<Tile> tiles, EventHub eventHub)
        {
            // Only frozen neighbours are damaged here; other tile states next to a match are
            // untouched by this path.
            List<Tile> adjacentTilesWeCanDamage = boardState.GetAdjacentTilesForCollectionOfTiles(tiles).Where(tile => tile.Type.IsFrozen()).ToList();

            foreach (Tile tile in adjacentTilesWeCanDamage)
            {
                DamageTileAndUnfreeze(tile, eventHub);
            }
        }

        /// <summary>
        /// Captures the type before and after damage so a TileTypeChangedEvent is emitted only when
        /// the tile actually changed, never for damage that leaves the type as it was.
        /// </summary>
        public static void DamageTileAndUnfreeze(Tile tile, EventHub eventHub)
        {
            TileType typePreDamage = tile.Type;

            tile.ApplyDamage();

            tile.UnfreezeTileIfFrozen();

            TileType typePostDamage = tile.Type;

            if(typePreDamage != typePostDamage)
            {
                // The cause is always reported as Match, whatever triggered the damage.
                eventHub.EmitEvent(new TileTypeChangedEvent(tile, typePreDamage, typePostDamage, GemRemovedEvent.CauseOfRemoval.Match));
            }
        }

        /// <summary>
        /// An extra match is actually a special gem that represents a blocker that can be connected to other matches
        /// even though it can't be matched itself. We call it an extra match gem but the idea is the same.
        /// </summary>
        /// <param name="gem">Gem</param>
        /// <param name="cause">Cause</param>
        /// <param name="damageValue">Damage value</param>
        /// <param name="boardState">Board State</param>
        /// <param name="matchTiles">Match tiles</param>
        /// <param name="gemFactory">Gem Factory</param>
        /// <param name="eventHub">Event hub</param>
        private static bool DamageGem(Gem gem, GemRemovedEvent.CauseOfRemoval cause, int damageValue, BoardState boardState, IEnumerable<Tile> matchTiles, IGemFactory gemFactory, EventHub eventHub)
        {
            // A gem on a frozen tile is shielded; returning false lets the caller fall through to
            // its own clearing rules.
            if(gem.Tile.Type.IsFrozen())
            {
                return false;
            }

            if(gem is BlockerGem)
            {
                if(((BlockerGem)gem).Damage(damageValue)) 
                {
                    // The damaged event is sent before the removed event in both branches, so
                    // listeners always see the hit first, then the removal.
                    eventHub.EmitEvent(new GemDamagedEvent(gem, cause));
                    eventHub.EmitEvent(new GemRemovedEvent(gem, cause, null));
                    // The tile is cleared only after both events are sent, so handlers can still
                    // read the gem's tile.
                    gem.Tile.Gem = null;
                }
                else
                {
                    eventHub.EmitEvent(new GemDamagedEvent(gem, cause));
                }
                // Returns true even when the blocker survives, which stops the caller from also
                // destroying it as a plain gem.
                return true;
            }
            else if(gem is UnmatchableGem)
            {
                if(((UnmatchableGem)gem).Damage(damageValue))
                {
                    eventHub.EmitEvent(new GemDamagedEvent(gem, cause));
                    eventHub.EmitEvent(new GemRemovedEvent(gem, cause, null));
                    gem.Tile.Gem = null;
                }
                else
                {
                    eventHub.EmitEvent(new GemDamagedEvent(gem, cause));
                }
                return true;
            }
            else if(gem.Type.IsArmouredGlumpGem())
            {
                ((GlumpGem)gem).Damage(damageValue);
                // Armoured gems only ever take damage here and are never removed by this method.
                eventHub.EmitEvent(new GemDamagedEvent(gem, cause));
                return true;
            }
            else if(gem is ExtraMatchesGem)
            {
                // When the extra-match gem breaks it is replaced in place by a normal gem of the
                // same colour rather than leaving the tile empty.
                if(((ExtraMatchesGem)gem).Damage())
                {
                    Gem replacingGem = gemFactory.CreateGem(GemType.NORMAL, gem.Color);
                    gem.Tile.Gem = replacingGem;
                    // The replacement's position is read after it is assigned to the tile, so the
                    // assignment must come first.
                    eventHub.EmitEvent(new GemReplacedEvent(gem, replacingGem, GemReplacedEvent.CauseOfReplacement.ExtraMatchDamaged, replacingGem.Tile.Position, true));
                }
                return true;
            }
            else if(gem is RockGem)
            {
                eventHub.EmitEvent(new GemRemovedEvent(gem, cause, null));
                gem.Tile.Gem = null;
                return true;
            }
            else if(gem is DigTargetGem)
            {
                List<Tile> droppedOnTiles = new List<Tile>();
                List<Tile> clearedTiles = new List<Tile>();
                // Activation fills droppedOnTiles with tiles whose gems should be cleared; tiles
                // in matchTiles are skipped so the match logic removes those gems once, not twice.
                gem.Activate(GemColor.RANDOM_COLOR, boardState, droppedOnTiles, clearedTiles, eventHub);

                foreach(Tile t in droppedOnTiles)
                {
                    // only clear out tiles that aren't being matched
                    if(matchTiles.Contains(t))
                    {
                        continue;
                    }

                    // A removed event is emitted per cleared tile before its gem is nulled.
                    eventHub.EmitEvent(new GemRemovedEvent(t.Gem, cause, null));
                    t.Gem = null;
                }
                return true;
            }
            else if(gem is DigVictoryGem)
            {
                List<Tile> droppedOnTiles = new List<Tile>();
                List<Tile> clearedTiles = new List<Tile>();
                gem.Activate(GemColor.RANDOM_COLOR, boardState, droppedOnTiles, clearedTiles, eventHub);

                foreach(Tile t in droppedOnTiles)
                {
                    // only clear out tiles that aren't being matched
                    if(matchTiles.Contains(t))
                    {
                        continue;
                    }

                    eventHub.EmitEvent(new GemRemovedEvent(t.Gem, cause, null));
                    t.Gem = null;
                }
                return true;
            }
            // Any other gem type is not handled here; false tells DamageGemAndTile to apply its
            // destroy-or-match rule.
            return false;
        }

        /// <summary>
        /// This method is used for cleaning up hidden and attached gems that we find under the tiles that are being matched, or are
        /// being activated.
        /// </summary>
        /// <param name="boardState">BoardState</param>
        /// <param name="tile">Tile that is being matched or activated</param>
        /// <param name="causeOfRemoval">The reason that we are clearing the tile</param>
        /// <param name="gemFactory">The gem factory</param>
        /// <param name="eventHub">The event hub</param>
        /// <param name="gemsActivatedFromThis">The list of gems that have been activated from the gem on this tile, if any</param>
        /// <param name="spawnInfo">Information about what gem should be spawned as a result of this damage - useful for
        /// situations where we want to create a special gem as a result of matches, such as cleaning out a gem container. If
        /// a GemSpawnInfor is passed, then there will be no gem removed event emited for the gem that is being destroyed, on the
        /// assumption that there is another event that exists for the purpose of removing a gem of this color, such as matching/activating
        /// or something else.</param>
        public static void DamageGemAndTile(BoardState boardState, Tile tile, GemRemovedEvent.CauseOfRemoval causeOfRemoval, int damageValue, IGemFactory gemFactory, EventHub eventHub, List<Gem> gemsActivatedFromThis, BoardResolver.SpawnInfo spawnInfo = null)
        {
            // A null tile, as from a lookup off the board, is ignored.
            if(tile == null)
            {
                return;
            }

            // if there's a bush or lock present, then we should clear that out first before dealing with the gem it's covering up. Hidden
            // gems and tile-attached gems are two separate things, so we need to handle the case where there is one of each on this tile.
            bool gemCanBeDamaged = tile.GemCanBeDamaged();

            TileType typePretile = tile.Type;

            tile.ApplyDamage();

            bool unfrozeTile = tile.UnfreezeTileIfFrozen();

            bool untrappedTile = tile.UntrapTileIfTrapped();

            TileType typePostTile = tile.Type;

            // An event is sent only when damage or the unfreeze or untrap changed the tile type.
            if(typePretile != typePostTile)
            {
                eventHub.EmitEvent(new TileTypeChangedEvent(tile, typePretile, typePostTile, causeOfRemoval));
            }

            // If the tile has a gem, then let's damage that next. Each type of gem knows its own rules on damage, so we
            // won't clear anything out just by assuming.
            if(!tile.HasGem || !gemCanBeDamaged || unfrozeTile || untrappedTile)
            {
                // Freeing a frozen or trapped tile uses up this hit, so the gem beneath survives
                // until a later one.
                return;
            }

            // some gem types may be damaged or damaged or removed
            if(DamageGem(tile.Gem, causeOfRemoval, damageValue, boardState, new List<Tile>(), gemFactory, eventHub) == false)
            {
                // if the gem is destroyable (like if it's a bear overlapping a match) or if it is a regular gem and is being matched,
                // then we'll clear it out
                if(tile.Gem.CanBeDestroyed
                    || causeOfRemoval == GemRemovedEvent.CauseOfRemoval.Match && !tile.Gem.CannotBeMatched)
                {
                    // if this is a special spawn, then overwrite this gem with a new one, otherwise, clear it out
                    if(spawnInfo != null)
                    {
                        Gem orig = tile.Gem;

                        tile.Gem = spawnInfo.Gem;

                        // With spawn info the old gem is swapped for the spawned one without a
                        // removed event, leaving the removal to whatever event produced the spawn.
                        eventHub.EmitEvent(new GemReplacedEvent(orig, spawnInfo.Gem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, spawnInfo.TargetTile.Position, showVisually: true));
                    }
                    else
                    {
                        // Some gems are cleared silently; the tile is emptied either way.
                        if(tile.Gem.SendsRemovedEvents())
                        {
                            eventHub.EmitEvent(new GemRemovedEvent(tile.Gem, causeOfRemoval, gemsActivatedFromThis));
                        }
                        tile.Gem = null;
                    }
                }
            }
        }
    }
}
