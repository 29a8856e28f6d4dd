
/*
 * Read-only pairing of a player reference and a level mode type.
 */
namespace Match3
{
	public class PlayerInfo
	{
		public PlayerInfo (Player player)
		{
		}

		public PlayerRef PlayerRef { get; private set; }
		public LevelDescription.LevelModeType LevelModeType { get; private set; }
	}

}
