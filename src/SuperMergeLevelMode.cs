/*
 * Tracks progress toward the largest super merge gem. It reports merges remaining from the count
 * of large super merge gems on the board, and wins when a largest one is spawned or placed as a
 * replacement.
 */
using System;

public class SuperMergeLevelMode : LevelMode
{
    private Match3.BoardState _boardState;
    /// <summary>
    /// Starts at -1 so the first spawn or replacement always emits a change.
    /// </summary>
    private int _lastCalculatedMergesRemaining = -1;

    public override LevelMode Clone(Match3.BoardState boardState, Match3.EventHub newEventHub)
    {
        return new SuperMergeLevelMode(boardState, newEventHub) { GameCompletionState = GameCompletionState };
    }

    public override Match3.LevelModeInfo GetLevelModeInfo()
    {
        int mergesRemaining = CalculateMergesRemaining();
        return new Match3.SuperMergeLevelModeInfo(mergesRemaining, LevelModeType);
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.SuperMerge; }
    }

    private int CalculateMergesRemaining()
    {
        int mergesDone = _boardState.GetNumberOfGemsOfType(Match3.GemType.LARGE_SUPER_MERGE);
        // For example, 0 large gems give 4, 3 give 1 and 5 give 1, since the value is clamped to
        // never drop below one.
        int mergesRemaining = 4 - mergesDone;
        if (mergesRemaining < 1)
            mergesRemaining = 1;
        return mergesRemaining;
    }

    public SuperMergeLevelMode(Match3.BoardState boardState, Match3.EventHub eventHub) : base(eventHub)
    {
        _boardState = boardState;
    }

    public override void OnBoardChangedEvent(Match3.BoardChangedEvent boardChangedEvent)
    {
        Match3.GemSpawnedEvent gemSpawnedEvent = boardChangedEvent as Match3.GemSpawnedEvent;
        Match3.GemReplacedEvent gemReplacedEvent = boardChangedEvent as Match3.GemReplacedEvent;

        Match3.GemType gemType = Match3.GemType.NONE;

        if (gemSpawnedEvent != null)
            gemType = gemSpawnedEvent.SpawnedGem.Type;
        else if (gemReplacedEvent != null)
            gemType = gemReplacedEvent.ReplacementGemInfo.Type;
        else
            return;

        // Recounts on every spawn or replacement but emits only when the count differs.
        int mergesRemaining = CalculateMergesRemaining();
        if (mergesRemaining != _lastCalculatedMergesRemaining)
        {
            _lastCalculatedMergesRemaining = mergesRemaining;
            LevelModeChanged();
        }

        // The win depends only on the new gem's type, not on the count above.
        if (gemType == Match3.GemType.LARGEST_SUPER_MERGE)
            PlayerWon();
    }
}
