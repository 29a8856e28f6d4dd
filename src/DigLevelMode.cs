/*
 * Tracks progress in a dig-goal level by remembering the largest row index reached by a moved gem
 * or an empty spawn, and measures the gap from there to the Moshling's last position. Board events
 * move that mark and raise LevelModeChanged when the gap changes or a DIG_TARGET gem is activated,
 * and activating a DIG_VICTORY gem wins the level.
 */
using System;
using Match3;

public class DigLevelMode : LevelMode
{
    private BoardState _boardState;
    private int _furthestMovedGem;

    /// <summary>
    /// Starts at -1 so the first event raises LevelModeChanged unless the gap happens to equal -1.
    /// </summary>
    private int _lastCalculatedRowsFromMoshling = -1;

    public DigLevelMode(EventHub eventHub, BoardState boardState)
        : base(eventHub)
    {
        _boardState = boardState;
    }

    public override LevelMode Clone(BoardState boardState, EventHub newEventHub)
    {
        var level = new DigLevelMode(newEventHub, boardState);
        level.GameCompletionState = GameCompletionState;
        return level;
    }

    public override LevelModeInfo GetLevelModeInfo()
    {
        int numJellypenosLeft = _boardState.GetNumberOfGemsOfType(GemType.DIG_TARGET);
        int rowsFromMoshling = CalculateRowsFromMoshling();

        return new DigLevelModeInfo(numJellypenosLeft, rowsFromMoshling, _boardState.MoshlingLastPosition, LevelModeType);
    }

    private int CalculateRowsFromMoshling()
    {
        // Example: Moshling at row 9 with the furthest gem at row 6 gives 3 rows.
        return _boardState.MoshlingLastPosition.y - _furthestMovedGem;
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.Dig; }
    }

    public override void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent)
    {
        bool forceLevelModeChanged = false;

        // Measured before this event moves the mark, so a move carried by this event is reported
        // on the following event.
        int rowsFromMoshling = CalculateRowsFromMoshling();
        if (rowsFromMoshling != _lastCalculatedRowsFromMoshling)
        {
            forceLevelModeChanged = true;
            _lastCalculatedRowsFromMoshling = rowsFromMoshling;

            LevelModeChanged();
        }

        if (boardChangedEvent is GemMovedEvent)
        {
            var gemMovedEvent = (GemMovedEvent)boardChangedEvent;
            int newYPosition = gemMovedEvent.DestinationPosition.y;

            if (newYPosition > _furthestMovedGem)
            {
                _furthestMovedGem = newYPosition;
            }
        }

        if (boardChangedEvent is GemSpawnedEvent)
        {
            var gemSpawnedEvent = (GemSpawnedEvent)boardChangedEvent;
            if (gemSpawnedEvent.SpawnedGem.Type == GemType.NONE)
            {
                int yPosition = gemSpawnedEvent.SpawnGridPosition.y;

                if (yPosition > _furthestMovedGem && yPosition < 8)
                {
                    _furthestMovedGem = yPosition;
                }
            }
        }

        if (boardChangedEvent is SpecialGemActivatedEvent)
        {
            var activationEvent = (SpecialGemActivatedEvent)boardChangedEvent;
            // forceLevelModeChanged stops a second LevelModeChanged within one event when the gap
            // check above has already raised one.
            if (activationEvent.GemInfo.Type == GemType.DIG_TARGET && !forceLevelModeChanged)
            {
                LevelModeChanged();
            }
            else if (activationEvent.GemInfo.Type == GemType.DIG_VICTORY)
            {
                PlayerWon();
            }
        }
    }
}
