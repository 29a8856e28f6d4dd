/*
 * Carries out gem swaps on the board state: player swaps, automatic swaps and teleports, plus
 * destructive moves that replace the target gem. PerformSwap runs a chain of checks that each
 * return false, then emits swap events through the EventHub, exchanges the gems and hands off to a
 * BoardResolver with forced falling directions. Swaps of special gems go through GemsWereSwapped,
 * which turns pairs such as nuke, area and line clearers into merged special gems before
 * GemActivator fires them. Player swaps then count down every bomb on the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Opencoding.CommandHandlerSystem;

namespace Match3
{
    public class Swapper
    {
        private BoardState _boardState;
        private EventHub _eventHub;
        private IGemFactory _gemFactory;
        private GemSpawner _gemSpawner;
        private Random _random;

        public Swapper(BoardState boardState, IGemFactory gemFactory, GemSpawner gemSpawner, EventHub eventHub, Random random)
        {
            _random = random;
            _gemSpawner = gemSpawner;
            _eventHub = eventHub;
            _boardState = boardState;
            _gemFactory = gemFactory;
        }

        public bool CreepShouldProgress { get; private set; }

        /// <returns>A boolean denoting whether or not the swap was successful, for example.  A 
        /// swap between two adjacent, but unrelated tiles will fail (return false), unless a 
        /// special swap causes a change to the board.</returns>
        public bool PerformSwap(CommonTypes.Vector2Int position, CommonTypes.Vector2Int targetPosition, bool automaticSwap, bool teleporting)
        {
            // The deltas are source minus target, used further down to choose the forced falling
            // direction of the two gems.
            int deltaX = position.x - targetPosition.x;
            int deltaY = position.y - targetPosition.y;
            // isAdjacent holds the negation of AreTilesAdjacent, so it is true when the two
            // positions are not neighbours; every later test reads it that way.
            bool isAdjacent = !BoardUtils.AreTilesAdjacent(position, targetPosition);

            // A player swap that is neither automatic nor a teleport is rejected at once when the
            // tiles are not neighbours.
            if (!teleporting && !automaticSwap && isAdjacent)
            {
                return false;
            }

            Tile tileAtPosition = _boardState.GetTileAt(position);
            Tile tileAtTargetPosition = _boardState.GetTileAt(targetPosition);

            if (tileAtPosition == null || tileAtTargetPosition == null)
            {
                return false;
            }

            // The target counts as reached through a portal if the source tile's entrance or exit
            // portal links to it.
            bool swapIsThroughPortal = tileAtPosition.EntrancePortal != null && tileAtPosition.EntrancePortal.Other == tileAtTargetPosition
                                       || tileAtPosition.ExitPortal != null && tileAtPosition.ExitPortal.Other == tileAtTargetPosition;

            // An automatic swap may join tiles that are not neighbours only when a portal links
            // them; teleports skip this test.
            if (!teleporting && automaticSwap && !swapIsThroughPortal && isAdjacent)
            {
                return false;
            }

            Gem gemAtPosition = tileAtPosition.Gem;
            Gem gemAtTargetPosition = tileAtTargetPosition.Gem;

            // Check if first tile is valid position and whether it can hold the gem.
            if (!_boardState.IsValidPosition(position) ||
                !tileAtPosition.CanHoldGems ||
                !_boardState.TileIsVisible(tileAtPosition)
                )
            {
                return false;
            }

            // Check if first tile has a gem
            if (gemAtPosition == null || (gemAtTargetPosition == null && !gemAtPosition.CanBeSwappedWithNothing))
            {
                // A gem is always needed on the first tile. An empty target is allowed only when
                // that gem reports CanBeSwappedWithNothing.
                return false;
            }

            // Check if teleporting by looking at gem type, if teleporting no need to check for adjacency
            if (teleporting)
            {
                // Both gems must be teleportable; an empty target tile doesn't block a teleport.
                if (!GemUtils.CanBeTeleported(gemAtPosition.Type) || (gemAtTargetPosition != null && !GemUtils.CanBeTeleported(gemAtTargetPosition.Type)))
                {
                    return false;
                }
            }

            // Check if second tile is valid position and whether it can hold the gem
            if (!_boardState.IsValidPosition(targetPosition) ||
                !tileAtTargetPosition.CanHoldGems ||
                !_boardState.TileIsVisible(tileAtTargetPosition) ||
                (!automaticSwap && !tileAtPosition.GemCanBeSwappedByPlayer) ||
                (!automaticSwap && !tileAtTargetPosition.GemCanBeSwappedByPlayer) ||
                (automaticSwap && !tileAtPosition.GemCanBeSwappedAutomatically) ||
                (automaticSwap && tileAtTargetPosition.HasGem && !tileAtTargetPosition.GemCanBeSwappedAutomatically)
                )
            {
                // The rejection is sent as two frames, a will-swap notice and then INVALID_SWAP,
                // each ended straight away. The board is left untouched.
                _eventHub.EmitEventAndEndFrame(new GemWillSwapEvent(gemAtPosition.Tile.Position));
                _eventHub.EmitEventAndEndFrame(new GemSwapEvent(GemSwapEvent.GemSwapType.INVALID_SWAP, tileAtPosition, tileAtTargetPosition, automaticSwap));
                return false;
            }

            // Is the swap valid to create a "swap match"?
            bool thereIsAValidSwap = SwapFinder.IsValidSwapPresentAt(_boardState, tileAtPosition, tileAtTargetPosition);

            // Teleports and automatic swaps skip the match requirement; a player swap goes ahead
            // only when SwapFinder finds a match at these tiles.
            if (thereIsAValidSwap || teleporting || automaticSwap)
            {
                // The will-swap notice is delivered in its own frame before the swap event and
                // before any gem moves.
                _eventHub.EmitEventAndEndFrame(new GemWillSwapEvent(gemAtPosition.Tile.Position));

                // Swap tiles
                // For user initiated swaps emit event for general validity of swap (potentially 
                // resulting matches), whereas for teleportation emit an event that makes no promise
                // about matches; then fire an additional event specific to the swap/teleport type.
                var swapType = GemSwapEvent.GemSwapType.VALID_SWAP;
                if (teleporting)
                {
                    swapType = GemSwapEvent.GemSwapType.TELEPORT_SWAP;
                }

                // An automatic swap across a portal between tiles that are not neighbours sends
                // portal events, one per gem actually present; any other swap sends one
                // GemSwapEvent instead.
                if (automaticSwap && isAdjacent && swapIsThroughPortal)
                {
                    _eventHub.EmitEvent(new GemWentThroughPortalEvent(gemAtPosition, position, targetPosition, GemWentThroughPortalEvent.Cause.Swap));

                    if(gemAtTargetPosition != null) {
                        _eventHub.EmitEvent(new GemWentThroughPortalEvent(gemAtTargetPosition, targetPosition, position, GemWentThroughPortalEvent.Cause.Swap));
                    }
                }
                else
                {
                    // This event is only queued. For swaps that aren't teleports, the first
                    // EndFrame in ActivateSwapActivatedSpecialGems delivers it.
                    _eventHub.EmitEvent(new GemSwapEvent(swapType, tileAtPosition, tileAtTargetPosition, automaticSwap));
                }

                // Perform the swap
                tileAtPosition.Gem = gemAtTargetPosition;
                tileAtTargetPosition.Gem = gemAtPosition;

                // Force directions for falling
                var falledDirections = new Dictionary<Gem, CommonTypes.Direction>();
                // Example: position (3,2) to target (4,2) gives deltaX -1, so gemAtPosition gets
                // RIGHT and the target gem LEFT. When the two axes are equal in size, the vertical
                // branch decides.
                if (deltaX != 0 || deltaY != 0)
                {
                    CommonTypes.Direction direction;
                    if (Mathf.Abs(deltaX) > Mathf.Abs(deltaY))
                    {
                        direction = (deltaX > 0) ? CommonTypes.Direction.LEFT : CommonTypes.Direction.RIGHT;
                    }
                    else
                    {
                        direction = (deltaY > 0) ? CommonTypes.Direction.UP : CommonTypes.Direction.DOWN;
                    }

                    // Only gems still on the board get a forced direction; a null target gem is
                    // skipped.
                    if (gemAtPosition.IsOnBoard)
                    {
                        falledDirections[gemAtPosition] = direction;
                    }
                    if (gemAtTargetPosition != null && gemAtTargetPosition.IsOnBoard)
                    {
                        falledDirections[gemAtTargetPosition] = BoardUtils.ReverseDirection(direction);
                    }
                }

                // Resolve the swap
                if (!teleporting)
                {
                    // Special-gem combinations run after the gems have been exchanged, so each gem
                    // already sits on its new tile when it is examined.
                    ActivateSwapActivatedSpecialGems(gemAtTargetPosition, gemAtPosition);
                }

                var resolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);
                // The resolver receives the forced directions so the swapped gems fall the way
                // they were moved while it settles the board.
                resolver.Resolve(falledDirections);

                // Bombs count down only after a player swap has been resolved, never after
                // automatic swaps or failed swaps.
                if (!automaticSwap)
                {
                    // Successful "user swap", decrement all bomb counters
                    DecrementBombs();
                }
            }
            else
            {
                // Unsuccessful swap.
                // HACK: For animation purposes we have to end the sending frame so that the event
                //       may start the animation but not finish the current updateFrame.
                if (!teleporting)
                {
                    // A swap with no match is sent as will-swap followed by NON_MATCH_SWAP, each
                    // in its own frame, and no gem moves.
                    _eventHub.EmitEventAndEndFrame(new GemWillSwapEvent(gemAtPosition.Tile.Position));
                    _eventHub.EmitEventAndEndFrame(new GemSwapEvent(GemSwapEvent.GemSwapType.NON_MATCH_SWAP, tileAtPosition, tileAtTargetPosition, false));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Ends any pending frame so the swap events are delivered first, builds merged special
        /// gems with GemsWereSwapped and ends that frame too. Then it lets each swapped gem still
        /// on the board react through WasSwapped. Finally it passes the collected special gems and
        /// tiles to GemActivator.
        /// </summary>
        private void ActivateSwapActivatedSpecialGems(Gem gemAtTarget, Gem gemAtPosition)
        {
            var affectedTiles = new HashSet<Tile>();
            var recentlySpawnedBaseGemTiles = new List<Tile>();
            var specialGems = new HashSet<Gem>();

            _eventHub.EndFrame();
            GemsWereSwapped(gemAtPosition, gemAtTarget, affectedTiles, specialGems);
            _eventHub.EndFrame();

            if (gemAtPosition.IsOnBoard)
            {
                // now the gem on targetPosition is on position
                gemAtPosition.WasSwapped(_boardState, gemAtTarget, affectedTiles, recentlySpawnedBaseGemTiles, _eventHub);
            }

            if (gemAtTarget != null && gemAtTarget.IsOnBoard)
            {
                // now the gem on position is on targetposition
                gemAtTarget.WasSwapped(_boardState, gemAtPosition, affectedTiles, recentlySpawnedBaseGemTiles, _eventHub);
            }

            GemActivator.ActivateGems(specialGems, affectedTiles, new List<BoardResolver.SpawnInfo>(), GemRemovedEvent.CauseOfRemoval.SpecialGemAction, 1,
                recentlySpawnedBaseGemTiles, _eventHub, _gemFactory, _boardState);
        }

        /// <summary>
        /// Null gems are dropped first. A nuke takes priority, then an area gem; the line-clearer
        /// path runs only when every remaining gem is a horizontal or vertical clearer. Any other
        /// pairing changes nothing here.
        /// </summary>
        public void GemsWereSwapped(Gem a, Gem b, ICollection<Tile> tilesToClear, ICollection<Gem> gemsToActivate)
        {
            var gemsInSwap = new List<Gem>();
            if(a != null) {
                gemsInSwap.Add(a);
            }
            if(b != null) {
                gemsInSwap.Add(b);
            }

            if(gemsInSwap.Any((gem) => gem.Type == GemType.NUKE)) {
                HandleNukeSwap(gemsInSwap, tilesToClear, gemsToActivate);
            }
            else if(gemsInSwap.Any((gem) => gem.Type == GemType.AREA)) {
                HandleAreaSwap(gemsInSwap, tilesToClear, gemsToActivate);
            }
            else if(gemsInSwap.All((gem) => gem.Type == GemType.HORIZONTAL_CLEARER || gem.Type == GemType.VERTICAL_CLEARER)) {
                HandleLineClearerSwap(gemsInSwap, tilesToClear, gemsToActivate);
            }
        }

        /// <summary>
        /// Two area gems turn the first into a self-activating SUPER_AREA and leave the second in
        /// place. An area gem paired with a line clearer turns the first gem into an AREA_ROW of
        /// its own colour, removes the second gem and queues the new gem for activation.
        /// </summary>
        private void HandleAreaSwap(List<Gem> gemsInSwap, ICollection<Tile> tilesToClear, ICollection<Gem> gemsToActivate)
        {
            if(gemsInSwap.All((gem) => gem.Type == GemType.AREA)) {
                var otherGems = new List<Gem>(gemsInSwap);
                var a = gemsInSwap.First();
                otherGems.Remove(a);
                var tileA = a.Tile;

                // Called from ActivateSwapActivatedSpecialGems, the first gem is the one the swap
                // started from, now on the target tile, so the merged gem appears there.
                Gem newSpecialGem = _gemFactory.CreateGem(GemType.SUPER_AREA, a.Color);
                newSpecialGem.AutoActivates = true;
                tileA.Gem = newSpecialGem;

                _eventHub.EmitEvent(new GemReplacedEvent(a, newSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, tileA.Position, false));
            }
            else if(gemsInSwap.Any((gem) => gem.Type == GemType.HORIZONTAL_CLEARER || gem.Type == GemType.VERTICAL_CLEARER)) {
                var a = gemsInSwap.First();
                var b = gemsInSwap.Last();

                var newSpecialGem = _gemFactory.CreateGem(GemType.AREA_ROW, a.Color);

                var tile = a.Tile;
                tile.Gem = newSpecialGem;

                _eventHub.EmitEvent(new GemReplacedEvent(a, newSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, tile.Position, false));

                _eventHub.EmitEvent(new GemRemovedEvent(b, GemRemovedEvent.CauseOfRemoval.RemovedToBecomeSuperGem));
                // The removal event, tile damage and dirt-fringe update all go through b.Tile, so
                // they run before that tile is emptied.
                BoardDamager.DamageTileAndUnfreeze(b.Tile, _eventHub);
                UpdateDirtFringeOnGemRemoved(b, _eventHub);
                b.Tile.Gem = null;

                gemsToActivate.Add(newSpecialGem);
            }
        }

        /// <summary>
        /// Two nukes leave one SUPER_NUKE with no colour on the first gem's tile after removing the
        /// second nuke. A nuke with a line clearer or an area gem replaces the nuke with a combined
        /// gem of the partner's colour. It also turns every other visible gem of that colour into a
        /// self-activating special gem. A nuke with any other gem type changes nothing.
        /// </summary>
        private void HandleNukeSwap(List<Gem> gemsInSwap, ICollection<Tile> tilesToClear, ICollection<Gem> gemsToActivate)
        {
            if(gemsInSwap.All((gem) => gem.Type == GemType.NUKE)) {
                var a = gemsInSwap.First();
                var tileA = a.Tile;
                var b = gemsInSwap[1];

                _eventHub.EmitEvent(new GemRemovedEvent(b, GemRemovedEvent.CauseOfRemoval.RemovedToBecomeSuperGem));
                UpdateDirtFringeOnGemRemoved(b, _eventHub);
                b.Tile.Gem = null;

                // The second nuke is removed and its fringe updated before the first one is
                // replaced, so both events go out in this order.
                Gem newSpecialGem = _gemFactory.CreateGem(GemType.SUPER_NUKE, GemColor.NOT_APPLICABLE);
                tileA.Gem = newSpecialGem;
                _eventHub.EmitEvent(new GemReplacedEvent(a, newSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, tileA.Position, false));
            }
            else {
                // The nuke and its partner are picked by type, not by order in the list, so either
                // swap direction gives the same result.
                var nonNukeGem = gemsInSwap.First((gem) => !(gem.Type == GemType.NUKE));
                var nukeGem = gemsInSwap.First((gem) => gem.Type == GemType.NUKE);

                if(nonNukeGem.Type == GemType.HORIZONTAL_CLEARER || nonNukeGem.Type == GemType.VERTICAL_CLEARER) {
                    var nukeTile = nukeGem.Tile;
                    var nonNukeTile = nonNukeGem.Tile;

                    var newSpecialGem = _gemFactory.CreateGem(GemType.NUKE_ROWCOL, nonNukeGem.Color);
                    nukeTile.Gem = newSpecialGem;
                    _eventHub.EmitEvent(new GemReplacedEvent(nukeGem, newSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, nukeTile.Position, false));
                    newSpecialGem.AutoActivates = true;
                    nonNukeGem.AutoActivates = true;

                    // The matching tiles are copied into a list first, because the loop replaces
                    // gems on those tiles while it walks them.
                    var randomTiles = _boardState.VisibleTiles.Where(tile => tile.Gem != null && tile.Gem.Color == nonNukeGem.Color).ToList();

                    var i = 0;
                    foreach(var tile in randomTiles) {
                        // The swapped pair's own tiles are skipped so the combined gem and the
                        // partner keep their roles.
                        if(tile == nukeTile || tile == nonNukeTile) {
                            continue;
                        }
                        // i counts only converted tiles, so the first converted gem becomes a
                        // horizontal clearer, the second vertical, the third horizontal again, and
                        // so on.
                        var newClearerSpecialGem = _gemFactory.CreateGem((i % 2 == 0) ? GemType.HORIZONTAL_CLEARER : GemType.VERTICAL_CLEARER, nonNukeGem.Color);
                        var oldBaseGem = tile.Gem;
                        tile.Gem = newClearerSpecialGem;
                        _eventHub.EmitEvent(new GemReplacedEvent(oldBaseGem, newClearerSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, tile.Position, true));

                        // Each converted tile is also damaged and unfrozen, like a tile hit by the
                        // effect.
                        BoardDamager.DamageTileAndUnfreeze(tile, _eventHub);

                        newClearerSpecialGem.AutoActivates = true;
                        i++;
                    }
                }
                else if(nonNukeGem.Type == GemType.AREA) {
                    var nukeTile = nukeGem.Tile;
                    var nonNukeTile = nonNukeGem.Tile;

                    var newSpecialGem = _gemFactory.CreateGem(GemType.AREA_NUKE, nonNukeGem.Color);
                    nukeTile.Gem = newSpecialGem;
                    _eventHub.EmitEvent(new GemReplacedEvent(nukeGem, newSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, nukeTile.Position, false));
                    newSpecialGem.AutoActivates = true;
                    nonNukeGem.AutoActivates = true;

                    var randomTiles = _boardState.VisibleTiles.Where(tile => tile.Gem != null && tile.Gem.Color == nonNukeGem.Color).ToList();

                    foreach(var tile in randomTiles) {
                        if(tile == nukeTile || tile == nonNukeTile) {
                            continue;
                        }

                        var newSpecialGemLocal = _gemFactory.CreateGem(GemType.AREA, nonNukeGem.Color);
                        var oldBaseGem = tile.Gem;
                        tile.Gem = newSpecialGemLocal;
                        _eventHub.EmitEvent(new GemReplacedEvent(oldBaseGem, newSpecialGemLocal, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, tile.Position, true));

                        BoardDamager.DamageTileAndUnfreeze(tile, _eventHub);

                        newSpecialGemLocal.AutoActivates = true;
                    }

                    // Neighbours of the new AREA_NUKE that carry a dirt fringe are told about it
                    // once all same-colour gems have been converted.
                    UpdateDirtFringeOnGemRemoved(newSpecialGem, _eventHub);
                }
            }
        }

        /// <summary>
        /// Two line clearers merge into one CROSS_CLEARER of the first gem's colour on the first
        /// gem's tile. The second gem is removed and its tile damaged, and the cross clearer is
        /// queued for activation.
        /// </summary>
        private void HandleLineClearerSwap(List<Gem> gemsInSwap, ICollection<Tile> tilesToClear, ICollection<Gem> gemsToActivate)
        {
            var a = gemsInSwap.First();
            var b = gemsInSwap.Last();

            var newSpecialGem = _gemFactory.CreateGem(GemType.CROSS_CLEARER, a.Color);

            var tile = a.Tile;
            tile.Gem = newSpecialGem;
            _eventHub.EmitEvent(new GemReplacedEvent(a, newSpecialGem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, tile.Position, false));

            _eventHub.EmitEvent(new GemRemovedEvent(b, GemRemovedEvent.CauseOfRemoval.RemovedToBecomeSuperGem));
            // Damage and the fringe update read b.Tile, so both come before that tile is emptied
            // on the next line.
            BoardDamager.DamageTileAndUnfreeze(b.Tile, _eventHub);
            UpdateDirtFringeOnGemRemoved(b, _eventHub);
            b.Tile.Gem = null;

            gemsToActivate.Add(newSpecialGem);
        }

        /// <summary>
        /// Collects every bomb on the board first, then lowers each counter and reports its new
        /// TurnsRemaining. The frame is ended so all bomb updates are delivered together. The cast
        /// relies on every gem of type BOMB being a BombGem.
        /// </summary>
        private void DecrementBombs()
        {
            var bombGems = _boardState.Where(tile => tile.HasGem && tile.Gem.Type == GemType.BOMB).Select(tile => (BombGem)tile.Gem).ToList();
            foreach (var bombGem in bombGems)
            {
                bombGem.DecrementCounter();
                _eventHub.EmitEvent(new BombCounterChangedEvent(bombGem, bombGem.TurnsRemaining));
            }
            _eventHub.EndFrame();
        }

        /// <summary>
        /// Checks the four neighbours of the removed gem's tile. A neighbour whose gem has a dirt
        /// fringe gets an event naming the side facing the removed gem: the gem above is told
        /// South, the one to the left East, below North and to the right West. A null gem or a gem
        /// with no tile emits nothing.
        /// </summary>
        public static void UpdateDirtFringeOnGemRemoved(Gem gem, EventHub eventHub)
        {
            if(gem != null && gem.Tile != null && gem.Tile.Up != null && gem.Tile.Up.Gem != null && GemUtils.HasDirtFringe(gem.Tile.Up.Gem.Type)) {
                eventHub.EmitEvent(new GemHasDirtFringe(gem.Tile.Up.Gem, GemHasDirtFringe.Direction.South));
            }
            if(gem != null && gem.Tile != null && gem.Tile.Left != null && gem.Tile.Left.Gem != null && GemUtils.HasDirtFringe(gem.Tile.Left.Gem.Type)) {
                eventHub.EmitEvent(new GemHasDirtFringe(gem.Tile.Left.Gem, GemHasDirtFringe.Direction.East));
            }
            if(gem != null && gem.Tile != null && gem.Tile.Down != null && gem.Tile.Down.Gem != null && GemUtils.HasDirtFringe(gem.Tile.Down.Gem.Type)) {
                eventHub.EmitEvent(new GemHasDirtFringe(gem.Tile.Down.Gem, GemHasDirtFringe.Direction.North));
            }
            if(gem != null && gem.Tile != null && gem.Tile.Right != null && gem.Tile.Right.Gem != null && GemUtils.HasDirtFringe(gem.Tile.Right.Gem.Type)) {
                eventHub.EmitEvent(new GemHasDirtFringe(gem.Tile.Right.Gem, GemHasDirtFringe.Direction.West));
            }
        }

        /// <summary>
        /// Moves the source gem onto the target tile, taking away whatever gem was there, and then
        /// resolves the board. Unlike PerformSwap it throws instead of returning false when the
        /// move can't be made: tiles not connected, a tile missing, or no gem to move.
        /// </summary>
        public void DestructiveMove(CommonTypes.Vector2Int position, CommonTypes.Vector2Int targetPosition)
        {
            int deltaX = targetPosition.x - position.x;
            int deltaY = targetPosition.y - position.y;
            // True when the Manhattan distance is not 1. Example: (2,2) to (3,3) gives 2 and (2,2)
            // to itself gives 0, so both throw unless a portal links the tiles.
            bool swapIsFrom2DimAdjacentTiles = Math.Abs(deltaX) + Math.Abs(deltaY) != 1;

            Tile tileAtPosition = _boardState.GetTileAt(position);
            Tile tileAtTargetPosition = _boardState.GetTileAt(targetPosition);

            bool swapIsThroughPortal = tileAtPosition.EntrancePortal != null && tileAtPosition.EntrancePortal.Other == tileAtTargetPosition
                                       || tileAtPosition.ExitPortal != null && tileAtPosition.ExitPortal.Other == tileAtTargetPosition;

            if(swapIsFrom2DimAdjacentTiles && !swapIsThroughPortal) {
                throw new InvalidOperationException("Trying to destructive move between two unconnected tiles");
            }

            if(tileAtPosition == null || tileAtTargetPosition == null) {
                throw new InvalidOperationException("Trying to make a desctructive move without two valid tiles");
            }

            Gem gemAtPosition = tileAtPosition.Gem;
            Gem gemAtTargetPosition = tileAtTargetPosition.Gem;

            if(gemAtPosition == null) {
                throw new InvalidOperationException("Trying to make a destructive move with no gem to move");
            }

            if(gemAtTargetPosition != null)
            {
                // The removal event records which gem caused it, so subscribers can tell what took
                // the target gem away.
                var evt = new GemRemovedEvent(gemAtTargetPosition, GemRemovedEvent.CauseOfRemoval.DestructiveMove);
                evt.GemThatCausedRemoval = new GemInfo(gemAtPosition);
                _eventHub.EmitEvent(evt);
            }

            // An ordinary move is delivered in its own frame straight away, together with any
            // queued removal event; a portal move stays in the open frame for later delivery.
            if (!swapIsThroughPortal) {
                _eventHub.EmitEventAndEndFrame(new GemMovedEvent(gemAtPosition, tileAtPosition, tileAtTargetPosition));
            } else {
                _eventHub.EmitEvent(new GemWentThroughPortalEvent(gemAtPosition, tileAtPosition.Position, tileAtTargetPosition.Position, GemWentThroughPortalEvent.Cause.Swap));
            }

            // Placing the gem on the target tile also clears the source tile (the Tile.Gem setter
            // detaches it).
            tileAtTargetPosition.Gem = gemAtPosition;

            var resolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);
            // An empty direction map means no gem gets a forced falling direction during this
            // resolve.
            var falledDirections = new Dictionary<Gem, CommonTypes.Direction>();
            resolver.Resolve(falledDirections);
        }
    }
}
