/// <summary>
/// Wins the level when the reported total score reaches a fixed target.
/// </summary>
public class ScoreLevelMode : LevelMode
{
    public ScoreLevelMode(Match3.EventHub eventHub, int scoreTarget) : base(eventHub)
    {
        ScoreTarget = scoreTarget;
    }

    public int ScoreTarget { get; private set; }

    public int TotalScore { get; private set; }

    public override LevelMode Clone(Match3.BoardState boardState, Match3.EventHub newEventHub)
    {
        // Copies the target and completion state into the new mode.
        return new ScoreLevelMode(newEventHub, ScoreTarget) { GameCompletionState = GameCompletionState };
    }

    public override Match3.LevelModeInfo GetLevelModeInfo()
    {
        return new Match3.ScoreLevelModeInfo(LevelModeType, ScoreTarget, TotalScore);
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.Score; }
    }

    public override void OnGameChangedEvent(Match3.GameChangedEvent gameChangedEvent)
    {
        var scoreChanged = gameChangedEvent as Match3.ScoreChangedEvent;
        if (scoreChanged == null)
            return;

        // Keeps the latest total for the info, and a total equal to the target wins, e.g. target
        // 5000 and total 5000. Other game events are ignored.
        TotalScore = scoreChanged.TotalScore;

        if (scoreChanged.TotalScore >= ScoreTarget)
            PlayerWon();
    }
}
