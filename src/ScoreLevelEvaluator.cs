/*
 * Picks the won attempt when only one of them won; otherwise it picks the higher TotalScore,
 * keeping current on a tie.
 */
using UnityEngine;



public class ScoreLevelEvaluator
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
		
		if ( compareTo.TotalScore > current.TotalScore )
		{
			return compareTo;
		}
		
		return current;
	}
}
