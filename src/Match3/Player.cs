/*
 * Holds one player's index, game, score controller and level mode. It builds the mode from the
 * level description's mode type and forwards board and game events. Cloning creates a player on a
 * new board and event hub, cloning the level mode first and then the score controller against the
 * clone.
 */
namespace Match3
{
    public class Player
    {
        private LevelDescription _levelDescription;

        /// <summary>
        /// Used only by Clone, which fills every property itself.
        /// </summary>
        private Player()
        {
        }

        public Player(int playerIndex, LevelDescription levelDescription, BoardState boardState, EventHub eventHub, Game game)
        {
            Index = playerIndex;
            _levelDescription = levelDescription;
            LevelMode = CreateLevelMode(levelDescription, boardState, eventHub);
            Game = game;
            ScoreController = new ScoreController(this, eventHub);
        }

        public LevelMode LevelMode { get; set; }
        public Game Game { get; private set; }

        public ScoreController ScoreController { get; private set; }

        public int Index { get; private set; }

        public Player Clone(BoardState newBoardState, EventHub newEventHub, Game game)
        {
            var clone = new Player
            {
                Game = game,
                Index = Index,
                _levelDescription = _levelDescription,
                LevelMode = LevelMode.Clone(newBoardState, newEventHub),
            };
            // The score controller is cloned after the player exists, so it is given the clone
            // rather than this player.
            clone.ScoreController = ScoreController.Clone(clone, newEventHub);
            return clone;
        }

        private LevelMode CreateLevelMode(LevelDescription levelDescription, BoardState boardState, EventHub eventHub)
        {
            // Each mode type takes its own arguments from the description. Clear and Dig take the
            // board, and Home takes path targets, positions and the multi-colour flag.
            switch (levelDescription.LevelMode)
            {
                case LevelDescription.LevelModeType.Score:
                    return new ScoreLevelMode(eventHub, levelDescription.ScoreTarget);
                case LevelDescription.LevelModeType.Harvest:
                    return new HarvestLevelMode(eventHub, levelDescription.HarvestTargetsKeyedByMask);
                case LevelDescription.LevelModeType.Drop:
                    return new DropLevelMode(eventHub, boardState, levelDescription.DroppableTargets);
                case LevelDescription.LevelModeType.Clear:
                    return new ClearLevelMode(eventHub, boardState);
                case LevelDescription.LevelModeType.Dig:
                    return new DigLevelMode(eventHub, boardState);
                case LevelDescription.LevelModeType.SuperMerge:
                    return new SuperMergeLevelMode(boardState, eventHub);
                case LevelDescription.LevelModeType.Home:
                    return new HomeLevelMode(
                        eventHub, 
                        boardState,
                        levelDescription.PathTargetsKeyedByMask,
                        levelDescription.PathPositions, 
                        levelDescription.IsMultiColor);
            }
            // Any mode type without a case fails here rather than leaving the player without a
            // mode.
            throw new System.InvalidOperationException("Unrecognised level mode type");
        }

        public void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent)
        {
            // The score controller sees each board event before the level mode does.
            ScoreController.OnBoardChangedEvent(boardChangedEvent);
            LevelMode.OnBoardChangedEvent(boardChangedEvent);
        }

        public void OnGameChangedEvent(GameChangedEvent gameChangedEvent)
        {
            // Game events go only to the level mode.
            LevelMode.OnGameChangedEvent(gameChangedEvent);
        }

        public void SerializeToLevelDescription(LevelDescription levelDescription)
        {
        }
    }
}
