/// <summary>
/// Picks the better of two match attempts. A won game beats a lost one, then more removed targets
/// wins, then more removed rocks wins, and current is kept on a full tie.
/// </summary>
public class DigLevelEvaluator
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

		int compareToMatches = compareTo.NumberOfRemovedTargets;
		int currentMatches = current.NumberOfRemovedTargets;
		if ( compareToMatches < currentMatches )
		{
			return current;
		}
		if ( compareToMatches > currentMatches )
		{
			return compareTo;
		}
		
		// if everything is equal, the most number of rocks broken
		if ( compareTo.NumberOfRemovedRocks > current.NumberOfRemovedRocks )
		{
			return compareTo;
		}
		
		return current;
	}
}
