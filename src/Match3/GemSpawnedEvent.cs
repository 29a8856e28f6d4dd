/*
 * Records a gem spawned at a grid position, with a GemInfo of the gem and one of four causes.
 */
namespace Match3
{
	public class GemSpawnedEvent : BoardChangedEvent
	{
		public GemSpawnedEvent(Gem gem, CommonTypes.Vector2Int position, CauseOfSpawn causeOfSpawn)
		{
			SpawnedGem = new GemInfo(gem);
			SpawnGridPosition = position;
			CauseOfGemSpawn = causeOfSpawn;
		}

		public enum CauseOfSpawn
		{
			SpawnTile,
			SpecialGem,
			BoardSetup,
			SpecialSpawn
		}

		public GemInfo SpawnedGem { get; private set; }

		public CauseOfSpawn CauseOfGemSpawn { get; private set; }

		public CommonTypes.Vector2Int SpawnGridPosition { get; private set; }

        public override string ToString()
        {
            // The placeholders are not in argument order: the text reads gem, then type, then
            // position, then cause.
            return string.Format("Gem {0} of type {3} spawned at {1} ({2})", SpawnedGem.GemRef, SpawnGridPosition, CauseOfGemSpawn, SpawnedGem.Type);
        }
    }
}
