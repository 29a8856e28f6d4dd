/*
 * Picks the type and colour of a new gem from cumulative spawn weights in the level description. A
 * random float is scaled by the total weight and compared with thresholds from the highest down:
 * three unmatchable ranges first, then six colour ranges. Subclasses override creation and
 * cloning; this base class supplies no initial gems.
 */
using System;

namespace Match3
{
	public class GemSpawner
	{
		protected readonly Random _random;
		protected readonly LevelDescription _levelDescription;
		protected IGemFactory GemFactory
		{
			get; private set;
		}
		public GemSpawner( LevelDescription levelDescription, Random random, IGemFactory gemFactory )
		{
			GemFactory = gemFactory;
			_random = random;
			_levelDescription = levelDescription;
		}

		/// <summary>
		/// The board state is not used because this base spawner keeps no board reference.
		/// </summary>
		virtual public GemSpawner Clone( Random random, BoardState boardState, IGemFactory gemFactory )
		{
			return new GemSpawner( _levelDescription, random, gemFactory );
		}

		virtual public Gem CreateGem()
		{
			// Example: with a total weight of 10 and a roll of 0.75, the scaled value 7.5 gives
			// the first type, checked from the top, whose threshold it exceeds.
			float roll = _random.GetNextFloat();
			roll *= _levelDescription.AccumulateSpawnWeight;

			if( roll > _levelDescription.UnnmatchableGemsSpawnWeightRanges[2] )
			{
				return GemFactory.CreateGem( GemType.UNMATCHABLE_3_LIVES, GemColor.NOT_APPLICABLE );
			}
			if( roll > _levelDescription.UnnmatchableGemsSpawnWeightRanges[1] )
			{
				return GemFactory.CreateGem( GemType.UNMATCHABLE_2_LIVES, GemColor.NOT_APPLICABLE );
			}
			if( roll > _levelDescription.UnnmatchableGemsSpawnWeightRanges[0] )
			{
				return GemFactory.CreateGem( GemType.UNMATCHABLE, GemColor.NOT_APPLICABLE );
			}

			if( roll > _levelDescription.ColorGemsSpawnWeightRanges[5] )
			{
				return GemFactory.CreateGem( GemType.NORMAL, GemColor.COLOR_6 );
			}
			if( roll > _levelDescription.ColorGemsSpawnWeightRanges[4] )
			{
				return GemFactory.CreateGem( GemType.NORMAL, GemColor.COLOR_5 );
			}
			if( roll > _levelDescription.ColorGemsSpawnWeightRanges[3] )
			{
				return GemFactory.CreateGem( GemType.NORMAL, GemColor.COLOR_4 );
			}
			if( roll > _levelDescription.ColorGemsSpawnWeightRanges[2] )
			{
				return GemFactory.CreateGem( GemType.NORMAL, GemColor.COLOR_3 );
			}
			if( roll > _levelDescription.ColorGemsSpawnWeightRanges[1] )
			{
				return GemFactory.CreateGem( GemType.NORMAL, GemColor.COLOR_2 );
			}
			if( roll > _levelDescription.ColorGemsSpawnWeightRanges[0] )
			{
				return GemFactory.CreateGem( GemType.NORMAL, GemColor.COLOR_1 );
			}

			// A value at or below every threshold yields a normal gem requested with RANDOM_COLOR.
			return GemFactory.CreateGem( GemType.NORMAL, GemColor.RANDOM_COLOR );
		}

		virtual public Gem CreateInitialGem()
		{
			// Null means this spawner supplies no initial gem.
			return null;
		}
	}
}
