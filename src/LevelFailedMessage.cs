/// <summary>
/// Writes the "how close you were" line of the level-failed popups for one level mode (score still
/// needed, steps to home, targets left, ...).
/// </summary>
public interface LevelFailedMessage
{
    void ApplyEndOfLevelProgressMessage(UILabel label);
}
