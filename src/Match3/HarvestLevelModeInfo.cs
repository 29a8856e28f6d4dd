/*
 * Snapshot of harvest-mode targets, as int keys mapped to int counts, plus the number of remaining
 * gems.
 */
using CommonTypes;
using System.Collections.Generic;

namespace Match3
{
	public class HarvestLevelModeInfo : LevelModeInfo
	{
		public HarvestLevelModeInfo (Dictionary<int,int> harvestTargets, LevelDescription.LevelModeType levelModeType, int remainingGems) : base(levelModeType)
		{
			// Entries are copied into a new dictionary, so later changes to the caller's
			// dictionary don't reach this snapshot; a null argument throws in the loop.
			HarvestTargets = new Dictionary<int,int>();
			foreach (var kvp in harvestTargets) 
			{
				HarvestTargets[kvp.Key] = kvp.Value;
			}
			RemainingGems = remainingGems;
		}


		public Dictionary<int,int> HarvestTargets { get; private set;}
		public int RemainingGems { get; private set;}
        public override string ToString()
        {
            return "Harvest Level Mode Info. New Targets: " + HarvestTargets.ToCommaSeparatedString();
        }
	}
}
