public class SuperMergeLevelEvaluator
{
    public static MatchAttempt Compare(MatchAttempt current, MatchAttempt compareTo)
    {
        if (current.WonGame && !compareTo.WonGame)
        {
            return current;
        }

        if (compareTo.WonGame && !current.WonGame)
        {
            return compareTo;
        }

        // SuperMergeMatchScore is checked first, but a lower score does not end the comparison, so
        // more spawned gems can still make compareTo win.
        if (compareTo.SuperMergeMatchScore > current.SuperMergeMatchScore)
        {
            return compareTo;
        }

        if (compareTo.NumberOfSuperMergeGemsSpawned > current.NumberOfSuperMergeGemsSpawned)
        {
            return compareTo;
        }

        return current;
    }
}
