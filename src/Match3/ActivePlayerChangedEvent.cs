
/*
 * Game event announcing a new active player; the constructor keeps only an id-based PlayerRef,
 * plus the level mode info and type read from that player's LevelMode at that moment.
 */
namespace Match3
{
    public class ActivePlayerChangedEvent : GameChangedEvent
    {
        public ActivePlayerChangedEvent(Player newActivePlayer)
        {
            NewActivePlayer = new PlayerRef(newActivePlayer);
            LevelModeInfo = newActivePlayer.LevelMode.GetLevelModeInfo();
            LevelModeType = newActivePlayer.LevelMode.LevelModeType;
        }

        public PlayerRef NewActivePlayer { get; private set; }

        public LevelModeInfo LevelModeInfo { get; private set; }
        public LevelDescription.LevelModeType LevelModeType { get; private set; }

        public override string ToString()
        {
            // A null info drops the suffix, giving e.g. 'Active player is now number 1'.
            string gameModeInfo = LevelModeInfo != null ? (" Level Info " + LevelModeInfo) : string.Empty;

            return "Active player is now number " + NewActivePlayer.PlayerId + gameModeInfo;
        }
    }
}
