namespace Match3
{
    /// <summary>
    /// Spawner for super-merge levels: with the level's SuperMergeSpawnChance a spawn is a small
    /// super-merge piece, otherwise the usual weighted gem. Only the board's random source is
    /// used, so replays spawn the same pieces.
    /// </summary>
    public class SuperMergeSpawner : GemSpawner
    {
        public SuperMergeSpawner(LevelDescription levelDescription, Random random, IGemFactory gemFactory)
            : base(levelDescription, random, gemFactory)
        {
        }

        public override GemSpawner Clone(Random random, BoardState boardState, IGemFactory gemFactory)
        {
            return new SuperMergeSpawner(_levelDescription, random, gemFactory);
        }

        public override Gem CreateGem()
        {
            float roll = _random.GetNextFloat();
            if (roll < _levelDescription.SuperMergeSpawnChance)
            {
                return GemFactory.CreateGem(GemType.SMALL_SUPER_MERGE, GemColor.NOT_APPLICABLE);
            }
            return base.CreateGem();
        }
    }
}
