/// <summary>
/// Picks the won attempt when only one of them won; otherwise it picks the larger DroppableDeltaY,
/// keeping current on a tie.
/// </summary>
public class DropLevelEvaluator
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
		
		if (compareTo.DroppableDeltaY > current.DroppableDeltaY )
		{
            return compareTo;
		}
		
		return current;
	}
}
