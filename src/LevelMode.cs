/*
 * Base for level win conditions: it holds the event hub and completion state, receives board and
 * game events, and publishes fresh mode info when something changes.
 */
using CommonTypes;

public abstract class LevelMode
{
    public LevelMode(Match3.EventHub eventHub)
    {
        EventHub = eventHub;
    }

    protected Match3.EventHub EventHub { get; private set; }

    /// <summary>
    /// Set by PlayerWon or PlayerLost. Every subclass clone copies it over.
    /// </summary>
    public GameCompletionState GameCompletionState { get; protected set; }

    protected void PlayerLost()
    {
        GameCompletionState = GameCompletionState.PLAYER_LOST;
    }

    protected void PlayerWon()
    {
        GameCompletionState = GameCompletionState.PLAYER_WON;
    }

    public abstract LevelMode Clone(Match3.BoardState boardState, Match3.EventHub newEventHub);
    public virtual void OnBoardChangedEvent(Match3.BoardChangedEvent boardChangedEvent) { }
    public abstract Match3.LevelModeInfo GetLevelModeInfo();

    public abstract LevelDescription.LevelModeType LevelModeType { get; }


    protected void LevelModeChanged()
    {
        // Builds new info each time, so any side effects of the subclass's GetLevelModeInfo run on
        // every change.
        EventHub.EmitEvent(new Match3.LevelModeChangedEvent(GetLevelModeInfo(), LevelModeType));
    }

    public virtual void OnGameChangedEvent(Match3.GameChangedEvent gameChangedEvent)
    {
    }
}
