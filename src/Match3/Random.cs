/*
 * Wraps System.Random and counts every draw, so Clone can rebuild a generator from the same seed
 * and position; Reseed restarts that count at zero.
 */
using System;

namespace Match3
{
	public class Random
	{
		private System.Random _random;
		
		private int _seed;
		private int _numberIndex;

		public Random(int seed)
		{
			_random = new System.Random(seed);
			_seed = seed;
		}

		public Random(int seed, int numberIndex)
		{
			_random = new System.Random(seed);
			_seed = seed;
			_numberIndex = numberIndex;
			// Advances the fresh generator by one Next() call for each draw counted in the source,
			// e.g. an index of 3 discards three values.
			for (int i = 0; i < numberIndex; i++)
			{
				_random.Next();
			}
		}

		public Random Clone()
		{
			return new Random(_seed, _numberIndex);
		}

		public void Reseed(int seed)
		{
			_random = new System.Random(seed);
			_seed = seed;
			_numberIndex = 0;
		}

		public int GetSeed()
		{
			return _seed;
		}

		public float GetNextFloat()
		{
			_numberIndex++;
			return (float) _random.NextDouble();
		}

		public int GetNextInt(int min, int max)
		{
			_numberIndex++;
			return _random.Next(min, max);
		}
	}
}
