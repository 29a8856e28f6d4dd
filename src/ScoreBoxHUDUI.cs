
/// <summary>
/// Shows a score on a pulsing label: SetScore formats the number from the label's localization key,
/// with the pulse animation unless triggerAnim is false. Setup does nothing.
/// </summary>
public class ScoreBoxHUDUI : UnityEngine.MonoBehaviour
{
    public UILabel _DescriptionLabel = null;
    public PulsingLabelController _PulsingScoreLabel = null;

    public void Setup()
    {
    }

    public void SetScore(int score, bool triggerAnim = true)
    {
        if(triggerAnim)
        {
            _PulsingScoreLabel.FormatFromLocaKeyWithAnimation(score);
        }
        else
        {
            _PulsingScoreLabel.FormatFromLocaKey(score);
        }
    }
}
