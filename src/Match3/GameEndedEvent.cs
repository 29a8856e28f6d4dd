/*
 * Game event closing a game: it records the winner as a player reference, the final level mode
 * info, and the failure reason, which is None when the caller omits it.
 */
namespace Match3
{
    public class GameEndedEvent : GameChangedEvent
    {
        public enum FailureType
        {
            None,
            OutOfTime,
            OutOfMoves,           // Player ran out of moves
            BossWon,
            GlumpReachedMoshling,
            CreepDestroyedMoshling,
            CreepDestroyedJellypeno,
            CreepDestroyedDroppable,
            ReshuffleFailed
        }


        public GameEndedEvent(Player winningPlayer, LevelModeInfo levelModeInfo, FailureType failureType = FailureType.None)
        {
            // A null winner is kept as null instead of being passed to PlayerRef, which would
            // dereference it, so readers must check WinningPlayer before using its id.
            WinningPlayer = winningPlayer != null ? new PlayerRef(winningPlayer) : null;
            this.LevelModeInfo = levelModeInfo;
            Failure = failureType;
        }

        public PlayerRef WinningPlayer { get; private set; }
        public FailureType Failure { get; private set; }
        public LevelModeInfo LevelModeInfo { get; private set; }

        public override string ToString()
        {
            return "Game ended";
        }
    }
}
