/// <summary>
/// Picks the better of two match attempts. A won game beats a lost one; otherwise the one with more
/// tile damage wins, and current is kept on a tie.
/// </summary>
public class ClearLevelEvaluator
{
	public static MatchAttempt Compare(MatchAttempt current, MatchAttempt compareTo)
	{
		if ( current.WonGame && ! compareTo.WonGame )
		{
			return current;
		}
		
		if ( compareTo.WonGame && ! current.WonGame )
		{
			return compareTo;
		}
		
		if ( compareTo.DamageDoneToTile > current.DamageDoneToTile )
		{
			return compareTo;
		}
		
		return current;
	}
}
