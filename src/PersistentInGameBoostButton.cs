/// <summary>
/// The in-game button of a boost that stays on for several turns (the boss shield): while it
/// is on, the count shows the turns it has left instead of the stock.
/// </summary>
public class PersistentInGameBoostButton : Match3.InGameBoostButton
{
	public int TurnsLeftWithBoost { get; private set; }

	public void SetTurnsLeftWithBoost(int turnsLeft)
	{
		TurnsLeftWithBoost = turnsLeft;
		if (_CountLabel != null)
		{
			_CountLabel.text = turnsLeft.ToString();
		}
	}
}
