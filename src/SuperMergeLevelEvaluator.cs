/// <summary>
/// Picks the better of two match attempts. A won game beats a lost one, then the higher super merge
/// score wins, then the one with more super merge gems spawned wins, and current is kept on a full
/// tie. For example, equal scores of 10 with 2 and 3 gems pick the attempt with 3 gems.
/// </summary>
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

        // SuperMergeMatchScore is checked first; the number of spawned gems
        // only decides between attempts with equal scores.
        if (compareTo.SuperMergeMatchScore > current.SuperMergeMatchScore)
        {
            return compareTo;
        }

        if (compareTo.SuperMergeMatchScore < current.SuperMergeMatchScore)
        {
            return current;
        }

        if (compareTo.NumberOfSuperMergeGemsSpawned > current.NumberOfSuperMergeGemsSpawned)
        {
            return compareTo;
        }

        return current;
    }
}
