/*
 * Moves a home gem one tile at a time along a fixed path, paying for each step with moves earned
 * by destroying gems that match the current path target, and wins when the gem leaves the last
 * tile. Board events add earned moves to a pending count, and HomeGemCouldMoveEvent or a hammer
 * boost spends them. The path is blocked by a gem on the next tile that cannot be moved aside, or
 * by a creep or glump gem on the current tile, and blocking wipes pending moves. Path targets are
 * reused in a cycle as the path index grows.
 */
using System;
using System.Collections.Generic;
using CommonTypes;

public class HomeLevelMode : LevelMode
{
    /// <summary>
    /// The first value of each inner list is a bitmask that decodes to the gem type and colour of
    /// that target.
    /// </summary>
    private List<List<int>> _pathTargets = new List<List<int>>();
    private List<Vector2Int> _pathPositions;

    private bool _isMultiColor;

    private Match3.BoardState _boardState;

    private Match3.GemInfo _blockingGemInfo;
    private Match3.TileInfo _blockingTileInfo;
    private bool _blocked;

    /// <summary>
    /// Moves earned since arriving at the current tile, reported in the info and reset on each
    /// step.
    /// </summary>
    private int _movesAwardedThisIndex;
    /// <summary>
    /// Earned moves not yet spent; MoveIfPossible uses them and blocking zeroes them.
    /// </summary>
    private int _movesToMake;
    /// <summary>
    /// Counts target-colour gems removed by something other than a match; it resets at turn end and
    /// on each step.
    /// </summary>
    private int _nonMatchGemsDestroyed;

    public HomeLevelMode(Match3.EventHub eventHub, Match3.BoardState boardState, List<List<int>> pathTargets,
        List<Vector2Int> pathPositions, bool isMultiColor)
        : base(eventHub)
    {
        _pathTargets = new List<List<int>>(pathTargets);
        _boardState = boardState;
        _pathPositions = new List<Vector2Int>(pathPositions);
        _isMultiColor = isMultiColor;
    }


    private int PathIndex { get; set; }

    /// <summary>
    /// Targets repeat: with three targets, path index 4 uses target 1 and the next target is target
    /// 2.
    /// </summary>
    private int TargetIndex { get { return PathIndex%_pathTargets.Count; } }
    private int CurrentTarget { get { return _pathTargets[TargetIndex][0]; } }
    private int NextTarget
    {
        get
        {
            int nextIndex = (PathIndex + 1) % _pathTargets.Count;

            return _pathTargets[nextIndex][0];
        }
    }

    private struct DestroyedGem
    {
        public readonly Match3.GemColor Colour;
        public readonly Match3.GemType Type;
        public readonly Vector2Int Position;

        public readonly bool WasRemoveEvent;
        public readonly bool CauseIsMatch;

        /// <summary>
        /// Reduces a removal or replacement to colour, type and position. Replacements leave
        /// WasRemoveEvent and CauseIsMatch false, so they never count toward the non-match tally.
        /// </summary>
        public DestroyedGem(Match3.BoardChangedEvent changeEvent)
        {
            WasRemoveEvent = false;
            CauseIsMatch = false;
            if (changeEvent is Match3.GemRemovedEvent)
            {
                var evt = (Match3.GemRemovedEvent)changeEvent;
                Colour = evt.RemovedGemInfo.Color;
                Type = evt.RemovedGemInfo.Type;
                Position = evt.GemPosition;
                WasRemoveEvent = true;
                CauseIsMatch = evt.Cause == Match3.GemRemovedEvent.CauseOfRemoval.Match;
            }
            else if (changeEvent is Match3.GemReplacedEvent)
            {
                var evt = (Match3.GemReplacedEvent)changeEvent;
                Colour = evt.RemovedGemColor;
                Type = evt.RemovedGemType;
                Position = evt.Position;
            }
            else
            {
                throw new ArgumentException("Event type does not destroy a gem " + changeEvent.GetType());
            }
        }
    }

    public override LevelMode Clone(Match3.BoardState boardState, Match3.EventHub newEventHub)
    {
        return new HomeLevelMode(newEventHub, boardState, _pathTargets, _pathPositions, _isMultiColor)
            {
                GameCompletionState = GameCompletionState,
                PathIndex = PathIndex,
            };
    }

    public override Match3.LevelModeInfo GetLevelModeInfo()
    {
        // Building the info rechecks blocking. Every level-mode change event calls this, so it can
        // also clear pending moves.
        CheckIfBlocked();

        return new HomeLevelModeInfo(LevelModeType, PathIndex, CurrentTarget, NextTarget, _movesAwardedThisIndex, _pathPositions, _blockingGemInfo, _blockingTileInfo, _isMultiColor);
    }

    private void UpdateBlockingGemInfo()
    {
        // On or past the last tile there is no next tile to block.
        if(PathIndex >= _pathPositions.Count - 1)
        {
            _blockingGemInfo = null;
            _blockingTileInfo = null;
            return;
        }

        Match3.Tile nextTile = _boardState.GetTileAt(_pathPositions[PathIndex+1]);

        // The next tile blocks when its gem cannot be swapped automatically or is a glump gem. The
        // gem and tile info are then kept for the reported state.
        if (nextTile.HasGem && 
            (!nextTile.GemCanBeSwappedAutomatically || Match3.GemUtils.IsGlumpGem(nextTile.Gem.Type)))
        {
            _blockingGemInfo = new Match3.GemInfo(nextTile.Gem);
            _blockingTileInfo = new Match3.TileInfo(nextTile);
        }
        else
        {
            _blockingGemInfo = null;
            _blockingTileInfo = null;
        }
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.Home; }
    }
    public override void OnBoardChangedEvent(Match3.BoardChangedEvent boardChangedEvent)
    {
        // Once the completion state leaves NOT_COMPLETE, all later events are ignored.
        if (GameCompletionState != CommonTypes.GameCompletionState.NOT_COMPLETE)
            return;

        // Matches, removals and replacements can earn moves. Could-move events and hammer boosts
        // spend them, and movement and damage only refresh blocking.
        if (boardChangedEvent is Match3.GemsMatchedEvent)
            HandleGemsMatchedEvent((Match3.GemsMatchedEvent)boardChangedEvent);
        else if (boardChangedEvent is Match3.GemDamagedEvent)
            HandleGemDamagedEvent((Match3.GemDamagedEvent)boardChangedEvent);
        else if (boardChangedEvent is HomeGemCouldMoveEvent)
            HandleHomeGemCouldMoveEvent((HomeGemCouldMoveEvent) boardChangedEvent);
        else if (boardChangedEvent is Match3.GemRemovedEvent)
            HandleGemRemovedEvent((Match3.GemRemovedEvent) boardChangedEvent);
        else if (boardChangedEvent is Match3.HammerBoostUsedEvent)
            HandleHammerBoostChangedEvent((Match3.HammerBoostUsedEvent)boardChangedEvent);
        else if (boardChangedEvent is Match3.GemMovedEvent || boardChangedEvent is Match3.GemSwapEvent)
            HandleGemMovement();
        else if(boardChangedEvent is Match3.GemReplacedEvent)
            HandleGemReplacedEvent((Match3.GemReplacedEvent) boardChangedEvent);
        else if (boardChangedEvent is Match3.TurnCompleteEvent)
            HandleTurnComplete();

    }

    private void HandleGemsMatchedEvent(Match3.GemsMatchedEvent gemsMatchedEvent)
    {
        if (IsBlocked())
            return;

        Match3.GemType type;
        Match3.GemColor colour;
        Match3.GemUtils.GetGemTypeColorFromBitmask(CurrentTarget, out type, out colour);

        if (type == Match3.GemType.NORMAL)
        {
            // Only normal targets are earned by matches. In multi-colour mode a match of any
            // colour counts, and the move is reported at the first matched position.
            if (_isMultiColor || gemsMatchedEvent.GemColor == colour)
            {
                AwardMove(gemsMatchedEvent.GemColor, gemsMatchedEvent.GemPositions[0]);
            }
        }
    }

    private void HandleGemMovement()
    {
        bool wasBlocked = _blocked;
        CheckIfBlocked();
        
        // An event goes out only when blocking changed.
        if(wasBlocked != _blocked)
            LevelModeChanged();
    }

    private void HandleTurnComplete()
    {
        _nonMatchGemsDestroyed = 0;
    }

    private void AwardMove(Match3.GemColor colour, Vector2Int position)
    {
        _movesAwardedThisIndex ++;
        _movesToMake ++;
        // HomeMoveEvent is sent only for colour values 1 to 6; other colours still earn the move.
        if((int) colour >= 1 && (int) colour <= 6)
            EventHub.EmitEvent(new Match3.HomeMoveEvent(colour, position));
        LevelModeChanged();
    }

    private void HandleGemDamagedEvent(Match3.GemDamagedEvent gemDamagedEvent)
    {
        if (!_blocked)
            return;

        // While blocked, damage to the gem on the next path tile emits a change so the reported
        // blocking gem is refreshed.
        if (gemDamagedEvent.GemPosition == _pathPositions[PathIndex + 1])
        {
            LevelModeChanged();
        }
    }

    private void HandleHomeGemCouldMoveEvent(HomeGemCouldMoveEvent homeGemCouldMoveEvent)
    {
        MoveIfPossible();
    }

    private bool IsSpecialRemoval(Match3.GemType targetType, Match3.GemType removedType)
    {
        // Horizontal and vertical clearers stand in for each other, and any other non-normal
        // target needs the same type. Normal targets never count here.
        return IsClearer(targetType) && IsClearer(removedType) ||
            targetType != Match3.GemType.NORMAL && removedType == targetType;
    }

    private void HandleHammerBoostChangedEvent(Match3.HammerBoostUsedEvent hammerBoostUsedEvent)
    {
        bool moved = MoveIfPossible();
        // Emits a change even when no step was taken, so the shown state is refreshed after the
        // hammer.
        if(!moved)
            LevelModeChanged();
    }

    private bool IsClearer(Match3.GemType type)
    {
        return type == Match3.GemType.HORIZONTAL_CLEARER || type == Match3.GemType.VERTICAL_CLEARER;
    }

    private void HandleGemRemovedEvent(Match3.GemRemovedEvent gemRemovedEvent)
    {
        HandleGemDestruction(new DestroyedGem(gemRemovedEvent));
    }

    private void HandleGemReplacedEvent(Match3.GemReplacedEvent gemReplacedEvent)
    {
        HandleGemDestruction(new DestroyedGem(gemReplacedEvent));
    }

    private void HandleGemDestruction(DestroyedGem destroyedGem)
    {
        if (IsBlocked())
            return;

        Match3.GemType type;
        Match3.GemColor colour;
        Match3.GemUtils.GetGemTypeColorFromBitmask(CurrentTarget, out type, out colour);

        if (IsSpecialRemoval(type, destroyedGem.Type))
        {
            AwardMove(destroyedGem.Colour, destroyedGem.Position);
        }
        else if (destroyedGem.WasRemoveEvent)
        {
            // Every third target-colour removal not caused by a match, within one turn and one
            // tile, earns a move. For example, three such removals in one turn earn one move and
            // reset the count to 0.
            if (type == Match3.GemType.NORMAL && destroyedGem.Colour == colour && !destroyedGem.CauseIsMatch)
            {
                ++_nonMatchGemsDestroyed;
            }

            if (_nonMatchGemsDestroyed >= 3)
            {
                _nonMatchGemsDestroyed = 0;
                AwardMove(destroyedGem.Colour, destroyedGem.Position);
            }
        }
    }

    private bool IsBlocked()
    {
        bool wasBlocked = _blocked;
        CheckIfBlocked();

        if(wasBlocked != _blocked)
            LevelModeChanged();

        return _blocked;
    }

    private void CheckIfBlocked()
    {
        UpdateBlockingGemInfo();

        _blocked = _blockingGemInfo != null;

        Match3.Tile currentTile = _boardState.GetTileAt(_pathPositions[PathIndex]);

        // A creep or glump gem sitting on the current path tile also blocks.
        if (currentTile.HasGem && 
            (currentTile.Gem.Type == Match3.GemType.CREEP || Match3.GemUtils.IsGlumpGem(currentTile.Gem.Type)))
        {
            _blocked = true;
        }

        // Blocking throws away all pending moves, so moves earned before a block are never spent.
        if(_blocked)
            _movesToMake = 0;
    }

    private bool MoveIfPossible()
    {
        bool couldMove = false;

        CheckIfBlocked();

        // Takes one step per loop and rechecks blocking after each. The loop also stops once the
        // last step has set the win. It returns true when at least one step was taken.
        while (!_blocked && _movesToMake > 0 && GameCompletionState == CommonTypes.GameCompletionState.NOT_COMPLETE)
        {
            couldMove = true;
            MoveToNextLocation();
            CheckIfBlocked();
            --_movesToMake;
            // Each step ends its own frame.
            EventHub.EndFrame();
        }

        return couldMove;
    }

    private void MoveToNextLocation()
    {
        ++PathIndex;
        // A new tile starts with no moves shown and an empty non-match tally.
        _movesAwardedThisIndex = 0;
        _nonMatchGemsDestroyed = 0;

        LevelModeChanged();

        if (PathIndex < _pathPositions.Count - 1)
        {
            // Sends the move from the previous tile to the new one with the steps left. For
            // example, with five positions and a new index of 2, the gem moves from position 1 to
            // 2 with 2 steps left.
            EventHub.EmitEvent(new HomeGemShouldMoveEvent(_pathPositions[PathIndex - 1], _pathPositions[PathIndex], _pathPositions.Count - 1 - PathIndex));
        }
        else if (PathIndex == _pathPositions.Count - 1)
        {
            //Move the last gem out
            Match3.Tile previousTile = _boardState.GetTileAt(_pathPositions[PathIndex - 1]);
            // Reaching the last index removes the gem from the previous tile instead of moving it.
            // The code then clears that tile and wins.
            EventHub.EmitEvent(new Match3.GemRemovedEvent(previousTile.Gem, Match3.GemRemovedEvent.CauseOfRemoval.MoshlingGotHome, null));
            EventHub.EmitEvent(new HomeGemLastMoveEvent(1));
            previousTile.Gem = null;

            PlayerWon();
        }
    }
}
