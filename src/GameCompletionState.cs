namespace CommonTypes
{
    /// <summary>
    /// The default (INCOMPLETE, also spelt NOT_COMPLETE) means the level is still being played.
    /// </summary>
    public enum GameCompletionState
    {
        INCOMPLETE = 0,
        NOT_COMPLETE = INCOMPLETE,
        PLAYER_WON,
        PLAYER_LOST
    }
}
