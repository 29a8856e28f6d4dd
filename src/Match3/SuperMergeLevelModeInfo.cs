/*
 * Read-only super-merge snapshot that holds only the count of merges remaining.
 */
using CommonTypes;

namespace Match3
{
	public class SuperMergeLevelModeInfo : LevelModeInfo
	{

        public SuperMergeLevelModeInfo( int mergesRemaining, LevelDescription.LevelModeType levelModeType) : base(levelModeType)
        {
            MergesRemaining = mergesRemaining;
        }

        public int MergesRemaining { get; private set; }
	}
}
