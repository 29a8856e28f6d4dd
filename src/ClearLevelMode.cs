/*
 * Tracks how much clearing is left on the board in a clear-goal level and declares the win. Each
 * relevant board event triggers a full rescan of BoardState that sums every tile's ClearableLives,
 * and the totals feed both the win check and the ClearLevelModeInfo snapshot.
 */
using Match3;

public class ClearLevelMode : LevelMode
{
    private BoardState _boardState;
    /// <summary>
    /// Counts tiles with at least one life left, while _clearableLivesRemaining sums the lives
    /// themselves; tiles with lives 2, 0 and 1 give 2 tiles and 3 lives.
    /// </summary>
    private int _clearableTilesRemaining;
    private int _clearableLivesRemaining;

    public ClearLevelMode(EventHub eventHub, BoardState boardState) : base(eventHub)
    {
        this._boardState = boardState;
    }

    public override LevelMode Clone(BoardState boardState, EventHub newEventHub)
    {
        var level = new ClearLevelMode(newEventHub, boardState);

        // Only the completion state carries over; the totals start at zero and are refilled by the
        // next event that calls UpdateTotals.
        level.GameCompletionState = GameCompletionState;
        return level;
    }

    public override void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent)
    {
        if (boardChangedEvent is TileTypeChangedEvent)
        {
            UpdateTotals();
        }
        else if (boardChangedEvent is TurnCompleteEvent || boardChangedEvent is BoostUsedEvent)
        {
            UpdateTotals();
            // The win is checked only after a turn or a boost, so lives reaching zero through a
            // tile type change alone wait for the move to finish.
            if (_clearableLivesRemaining == 0)
            {
                PlayerWon();
            }
        }
        else if (boardChangedEvent is BoardInitializedEvent)
        {
            UpdateTotals();
        }
    }

    private void UpdateTotals()
    {
        int oldLives = _clearableLivesRemaining;
        _clearableLivesRemaining = 0;
        _clearableTilesRemaining = 0;
        foreach (Tile tile in _boardState)
        {
            if (tile == null)
                continue;

            int lives = tile.ClearableLives;
            _clearableLivesRemaining += lives;
            if (lives > 0)
                _clearableTilesRemaining++;
        }

        // Listeners are told only when the total number of lives changes.
        if (oldLives != _clearableLivesRemaining)
        {
            LevelModeChanged();
        }
    }

    public override LevelModeInfo GetLevelModeInfo()
    {
        return new ClearLevelModeInfo(_clearableTilesRemaining, _clearableLivesRemaining,LevelModeType);
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.Clear; }
    }
}
