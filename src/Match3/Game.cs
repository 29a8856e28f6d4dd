/*
 * Runs one match-3 game: it builds the board, players, level limiter, gem spawner and end-of-turn
 * mechanics from a LevelDescription and turns board activity into game outcomes. Board events
 * arrive as frames on a board event hub, go first to the current player's level mode and the
 * limiter, are re-emitted on the game hub, and only then are checked for win and loss conditions,
 * so a GameEndedEvent from those checks lands in a later frame. Turn completion rotates the active
 * player, runs end-of-turn mechanics and counts rounds. Award and respawn methods clear the ending
 * flag so play can resume, and static debug commands force a win or loss on the next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Opencoding.CommandHandlerSystem;


namespace Match3
{
	public class Game
	{
		#region Private Members
		/// <summary>
		/// Index into Players of whoever moves now; it wraps to 0 after the last player, which
		/// marks the end of a round.
		/// </summary>
		private int _currentPlayerIndex;
		/// <summary>
		/// Receives frames from the board; OnBoardFrameEmitted relays their events onto _eventHub.
		/// </summary>
		private EventHub _boardEventHub;
		private EventHub _eventHub;
		private Random _random;
		private GemSpawner _gemSpawner;
		private IGemFactory _gemFactory;

		private List<EndOfTurnMechanic> _endOfTurnMechanics;

		/// <summary>
		/// Set once a GameEndedEvent has been emitted so later board events do not end the game
		/// again; the award and respawn methods clear it.
		/// </summary>
		private bool _alreadyEndingGame;

		private BossActionsEndOfTurnMechanic _bossActionsEndOfTurnMechanic;
		/// <summary>
		/// Static, so these debug flags are shared by every Game instance, clones included, and are
		/// consumed by whichever instance runs Update first.
		/// </summary>
		private static int _winGameTurnsLeft = -1;

		private static bool _winGameOnNextTurn;

		private static bool _loseGameOnNextTurn;
		#endregion

		#region Public Properties
		public Board Board { get; private set; }

		private BoardState BoardState { get; set; }
		public LevelLimiter LevelLimiter { get; private set; }

		public LevelDescription LevelDescription { get; private set; }
		public Player[] Players { get; private set; }

		public Recording.Recording GameRecording { get; private set; }

		public int RoundIndex { get; private set; }
		public Player CurrentPlayer { get { return Players[_currentPlayerIndex]; } }

		public EventHub EventHub { get { return _eventHub; } set { _eventHub = value; } }

		public bool AlreadyEndingGame { get { return _alreadyEndingGame; } }
		#endregion


		#region Constructors
		//this constructor is used only for cloning the game, otherwise would cause multiple EventHubs to be created
        protected Game(EventHub eventhub, EventHub boardEventHub)
        {
            // The clone constructor leaves every other member unset; Clone fills them in.
            Recording.RecordingData.GameVersionNumber = VersionNumber.VersionString;
            _eventHub = eventhub;
            _eventHub.ModelChangedDelegate += OnGameFrameEmitted;
            _boardEventHub = boardEventHub;
            _boardEventHub.ModelChangedDelegate += OnBoardFrameEmitted;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Game"/> class.
		/// </summary>
		public Game(LevelDescription levelDescription, EventHub eventHub, bool recordBoardState, int randomSeed)
		{
			_eventHub = eventHub;
			_eventHub.ModelChangedDelegate += OnGameFrameEmitted;
			
			LevelDescription = levelDescription;

			// Any negative visible-bound coordinate selects the BoardState that takes only the
			// level size.
			if (levelDescription.MinVisibleBounds.x < 0 || levelDescription.MinVisibleBounds.y < 0 || levelDescription.MaxVisibleBounds.x < 0 || levelDescription.MaxVisibleBounds.y < 0) {
				BoardState = new BoardState(LevelDescription.LevelSize);
			} else {
				BoardState = new BoardState(LevelDescription.LevelSize, levelDescription.MinVisibleBounds, levelDescription.MaxVisibleBounds);
			}

            switch (LevelDescription.LimiterType)
            {
                case LevelDescription.LevelLimiterType.Time:
                    LevelLimiter = new TimeLevelLimiter(_eventHub, LevelDescription.LimiterValue);
                    break;
                case LevelDescription.LevelLimiterType.Turns:
                    LevelLimiter = new TurnLevelLimiter(_eventHub, LevelDescription.LimiterValue);
                    break;
                default:
                    LevelLimiter = new NullLevelLimiter(_eventHub);
                        break;
            }
			
			Players = new Player[LevelDescription.PlayerCount];

			for (int i = 0; i < LevelDescription.PlayerCount; i++)
			{
				Players[i] = new Player(i, LevelDescription, BoardState, _eventHub, this);
			}

			// Seed precedence: a non-zero seed in the level description wins, then a non-zero
			// argument, then the current clock ticks; passing 0 with a level seed of 42 gives 42.
			if (randomSeed == 0)
				randomSeed = (int)DateTime.Now.Ticks;

			if (LevelDescription.RandomSeed != 0)
				randomSeed = LevelDescription.RandomSeed;

			_random = new Random(randomSeed);
			// The factory, spawner, board and boss mechanic all share this one Random, so the
			// order of draws across them shapes the whole sequence of gems.
			_gemFactory = new DefaultGemFactory(_random, LevelDescription.NumberOfGemColoursAvalable);

			switch (LevelDescription.LevelMode)
			{
				case LevelDescription.LevelModeType.Drop:
					_gemSpawner = new DropModeGemSpawner(levelDescription, _random, BoardState, _gemFactory);
					break;
			    case LevelDescription.LevelModeType.SuperMerge:
			        _gemSpawner = new SuperMergeSpawner(levelDescription, _random, _gemFactory);
			        break;
				default:
					_gemSpawner = new GemSpawner(levelDescription, _random, _gemFactory);
					break;
			}

			_boardEventHub = new BoardEventHub(BoardState);
			_boardEventHub.ModelChangedDelegate += OnBoardFrameEmitted;

			// Hashes the serialized level description with MD5 so the recording carries the exact
			// level content as well as its name.
			string levelDescriptionHash = HashUtils.GetHashString(TweakSystem.Instance.Serialize(levelDescription.UniqueLevelName, levelDescription), HashUtils.HashType.MD5);

			GameRecording = new Recording.Recording(_random.GetSeed(), levelDescriptionHash, levelDescription.UniqueLevelName, recordBoardState);

			Board = new Board(BoardState, LevelDescription, _random, _gemFactory, _gemSpawner, _boardEventHub, GameRecording);
			// Announces player 0 as active; SetupEndOfTurnMechanics comes last because the boss
			// mechanic is built on Board.
			_eventHub.EmitEventAndEndFrame(new ActivePlayerChangedEvent(CurrentPlayer), 2);

			SetupEndOfTurnMechanics(levelDescription);
		}

		private void SetupEndOfTurnMechanics(LevelDescription levelDescription)
		{
			_endOfTurnMechanics = new List<EndOfTurnMechanic>();

			// Only boss battles get an end-of-turn mechanic, so _bossActionsEndOfTurnMechanic
			// stays null in every other level.
			if(levelDescription.IsBossBattle)
			{
				_bossActionsEndOfTurnMechanic = new BossActionsEndOfTurnMechanic(Board, _random, levelDescription, EventHub, (DefaultGemFactory)_gemFactory);
				_endOfTurnMechanics.Add(_bossActionsEndOfTurnMechanic);
			}
		}
		#endregion

		#region Factory methods
		/// <summary>
		/// Builds an independent game on fresh event hubs with copied random state, board,
		/// recording and limiter.
		/// </summary>
		public Game Clone()
		{
			EventHub newEventHub = new EventHub();
			EventHub boardEventHub = new EventHub(); 

			Game newGame = new Game(newEventHub, boardEventHub);

			newGame.LevelDescription = LevelDescription;

			newGame._endOfTurnMechanics = new List<EndOfTurnMechanic>();

			// The Random is cloned first so the new factory, spawner, board and boss mechanic all
			// draw from the copy and leave this game's sequence untouched.
			newGame._random = _random.Clone();

			newGame.BoardState = BoardState.Clone();
			newGame.GameRecording = this.GameRecording.Clone();

			newGame._gemFactory = new DefaultGemFactory(newGame._random, newGame.LevelDescription.NumberOfGemColoursAvalable);
			newGame._gemSpawner = _gemSpawner.Clone( newGame._random, newGame.BoardState, newGame._gemFactory );

			// Board gets the new game's board hub, the one the clone constructor subscribed
			// OnBoardFrameEmitted to, so board frames of the copy reach the copy.
			newGame.Board = Board.Clone(newGame.BoardState, newGame._random, newGame._boardEventHub, newGame.GameRecording, newGame._gemFactory, newGame._gemSpawner, newGame.LevelDescription);

			if (LevelLimiter != null)
			{
				newGame.LevelLimiter = LevelLimiter.Clone(newGame._eventHub);
			}

			if (newGame.LevelDescription.IsBossBattle)
			{
				newGame._bossActionsEndOfTurnMechanic = new BossActionsEndOfTurnMechanic( 
				                                  newGame.Board, 
				                                  newGame._random, 
				                                  newGame.LevelDescription, 
				                                  newEventHub,
				                                  (DefaultGemFactory)newGame._gemFactory);
				newGame._endOfTurnMechanics.Add(newGame._bossActionsEndOfTurnMechanic);
			}

			newGame._currentPlayerIndex = this._currentPlayerIndex;
			// Players are cloned last because each clone binds to the new BoardState, event hub
			// and Game.
			newGame.Players = Players.Select(x => x.Clone(newGame.BoardState, newGame._eventHub,newGame)).ToArray();

			return newGame;
		}

		#endregion

		#region Game Events
		/// <summary>
		/// Called with the elapsed time per step; time limiters count down here while turn limiters
		/// ignore it.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (LevelLimiter != null)
			{
				LevelLimiter.Update(deltaTime);
			}

			if (GameRecording != null)
				GameRecording.Update(deltaTime);

			if (_winGameOnNextTurn)
			{
                // A -1 turn count, set by WinGame, leaves the remaining turns unchanged; only a
                // turn limiter can take the forced value.
                if (_winGameTurnsLeft != -1 && LevelLimiter is TurnLevelLimiter) 
                {
                    ((TurnLevelLimiter)LevelLimiter).TurnsRemaining = _winGameTurnsLeft;
                }
			    Player player = Players.First();
				LevelModeInfo levelModeInfo = player.LevelMode.GetLevelModeInfo();
                _eventHub.EmitEventAndEndFrame(new GameEndedEvent(player, levelModeInfo, GameEndedEvent.FailureType.None), 2);
			}

            if (_loseGameOnNextTurn)
            {
                PlayerLostDueToLevelLimiter();
            }

			// Both flags are cleared on every Update, so a forced result fires once.
			_winGameOnNextTurn = false;

            _loseGameOnNextTurn = false;
		}

        private void OnBoardFrameEmitted(SimulationFrame simulationFrame)
        {
            // First pass: the current player and limiter see each event before it is copied to the
            // game hub, so their state is current when listeners read it.
            foreach (ModelChangedEvent modelChangedEvent in simulationFrame)
            {
                HandleBoardEvent((BoardChangedEvent) modelChangedEvent);
                _eventHub.EmitEvent(modelChangedEvent);
            }

            _eventHub.EndFrame(simulationFrame, 2);

            // The second pass runs after the frame is closed, so any GameEndedEvent comes in its
            // own frame after the board events that caused it.
            foreach (ModelChangedEvent modelChangedEvent in simulationFrame)
            {
                HandleBoardEventAfterBeingEmitted((BoardChangedEvent) modelChangedEvent);
            }
        }

        private void HandleBoardEventAfterBeingEmitted(BoardChangedEvent modelChangedEvent)
        {
            if (_alreadyEndingGame)
            {
                return;
            }

            // End game conditions
            if (modelChangedEvent is TurnCompleteEvent || modelChangedEvent is TeleportBoostUsedEvent || modelChangedEvent is HammerBoostUsedEvent || modelChangedEvent is ShuffleBoostUsedEvent)
            {
                // A winning player takes precedence over a limiter loss from the same turn, so a
                // level mode reporting PLAYER_WON on the last allowed move wins even though the
                // limiter has just ended the level.
                var winningPlayer = Players.FirstOrDefault(player => player.LevelMode.GameCompletionState == CommonTypes.GameCompletionState.PLAYER_WON);
                if (winningPlayer != null)
                {
                    var levelModeInfo = winningPlayer.LevelMode.GetLevelModeInfo();
                    _eventHub.EmitEventAndEndFrame(new GameEndedEvent(winningPlayer, levelModeInfo, GameEndedEvent.FailureType.None), 2);
                    _alreadyEndingGame = true;
                }
                else if (LevelLimiter.GameCompletionState == CommonTypes.GameCompletionState.PLAYER_LOST)
                {
                    PlayerLostDueToLevelLimiter();
                }
            }
            else if (modelChangedEvent is GemReplacedEvent)
            {
                GemReplacedEvent gemReplacedEvent = (GemReplacedEvent) modelChangedEvent;
                GemReplacedEvent.CauseOfReplacement causeOfReplacement = gemReplacedEvent.Cause;

                // Losing the Moshling target to creeps ends the game; a replacement with any other
                // cause is ignored here.
                if (gemReplacedEvent.RemovedGemType == GemType.HOME_TARGET ||
                    gemReplacedEvent.RemovedGemType == GemType.DIG_VICTORY)
                {
                    if (causeOfReplacement == GemReplacedEvent.CauseOfReplacement.CreepInvasion)
                    {
                        var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
                        _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.CreepDestroyedMoshling), 2);
                        _alreadyEndingGame = true;
                    }
                }

                // Dig Mode - Jellypeno destroyed by creeps.
                if (gemReplacedEvent.RemovedGemType == GemType.DIG_TARGET && causeOfReplacement == GemReplacedEvent.CauseOfReplacement.CreepInvasion)
                {
                    // The info snapshot is taken before the board is told of the loss.
                    var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
                    this.Board.DigTargetDestroyedByCreep(gemReplacedEvent.Position);
                    _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.CreepDestroyedJellypeno), 2);
                    _alreadyEndingGame = true;
                }

                if (GemUtils.IsDroppable(gemReplacedEvent.RemovedGemType) && causeOfReplacement == GemReplacedEvent.CauseOfReplacement.CreepInvasion)
                {
                    var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
                    this.Board.DroppableTargetDestroyedByCreep(gemReplacedEvent.Position, gemReplacedEvent.RemovedGemType);
                    _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.CreepDestroyedDroppable), 2);
                    _alreadyEndingGame = true;
                }
            }
            else if (modelChangedEvent is GemRemovedEvent)
            {
                GemRemovedEvent gemRemovedEvent = (GemRemovedEvent) modelChangedEvent;
                GemRemovedEvent.CauseOfRemoval causeOfRemoval = gemRemovedEvent.Cause;

                // Home Mode - Glump destroyed by moves.
                if (gemRemovedEvent.RemovedGemInfo.Type == GemType.HOME_TARGET ||
                    gemRemovedEvent.RemovedGemInfo.Type == GemType.DIG_VICTORY)
                {
                    // The same target lost to a destructive move or to creeps ends with different
                    // failure types; other removal causes leave the game running.
                    var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
                    if (causeOfRemoval == GemRemovedEvent.CauseOfRemoval.DestructiveMove)
                    {
                        _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.GlumpReachedMoshling), 2);
                        _alreadyEndingGame = true;
                    }
                    // Home Mode - Moshling destroyed by creeps.
                    else if (causeOfRemoval == GemRemovedEvent.CauseOfRemoval.CreepInvasion)
                    {
                        _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.CreepDestroyedMoshling), 2);
                        _alreadyEndingGame = true;
                    }
                }

                // Dig Mode - Jellypeno destroyed by creeps.
                if (gemRemovedEvent.RemovedGemInfo.Type == GemType.DIG_TARGET && causeOfRemoval == GemRemovedEvent.CauseOfRemoval.CreepInvasion)
                {
                    var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
                    this.Board.DigTargetDestroyedByCreep(gemRemovedEvent.GemPosition);
                    _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.CreepDestroyedJellypeno), 2);
                    _alreadyEndingGame = true;
                }

                if (GemUtils.IsDroppable(gemRemovedEvent.RemovedGemInfo.Type) && causeOfRemoval == GemRemovedEvent.CauseOfRemoval.CreepInvasion)
                {
                    var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
                    this.Board.DroppableTargetDestroyedByCreep(gemRemovedEvent.GemPosition, gemRemovedEvent.RemovedGemInfo.Type);
                    _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, GameEndedEvent.FailureType.CreepDestroyedDroppable), 2);
                    _alreadyEndingGame = true;
                }
            }
        }

        /// <summary>
        /// Maps the limiter's end reason to a failure type: a normal end is OutOfMoves for a turn
        /// limiter and OutOfTime for any other limiter, including a NullLevelLimiter ended by a
        /// bomb counter reaching zero, while a failed reshuffle gives ReshuffleFailed.
        /// </summary>
        private void PlayerLostDueToLevelLimiter()
        {
            GameEndedEvent.FailureType failureType = GameEndedEvent.FailureType.OutOfMoves;
            if (this.LevelLimiter.ReasonForEnd == LevelLimiter.EndedReason.NORMAL)
            {
                if (this.LevelLimiter is TurnLevelLimiter)
                {
                    failureType = GameEndedEvent.FailureType.OutOfMoves;
                }
                else
                {
                    failureType = GameEndedEvent.FailureType.OutOfTime;
                }
            }
            else if (this.LevelLimiter.ReasonForEnd == LevelLimiter.EndedReason.RESHUFFLE_FAIL)
            {
                failureType = GameEndedEvent.FailureType.ReshuffleFailed;
            }

            var levelModeInfo = Players[0].LevelMode.GetLevelModeInfo();
            _eventHub.EmitEventAndEndFrame(new GameEndedEvent(null, levelModeInfo, failureType), 2);
            _alreadyEndingGame = true;
        }

		private void HandleBoardEvent(BoardChangedEvent boardChangedEvent)
		{
			// The player's level mode and the limiter are updated before turn handling so
			// HandleTurnCompleteEvent sees the completion states this event produced.
			CurrentPlayer.OnBoardChangedEvent(boardChangedEvent);

			if (LevelLimiter != null)
			{
				LevelLimiter.OnBoardChangedEvent(boardChangedEvent);
			}

			if (boardChangedEvent is TurnCompleteEvent)
			{
				HandleTurnCompleteEvent(boardChangedEvent);
			}
		}

        private void OnGameFrameEmitted(SimulationFrame simulationFrame)
        {
            foreach (ModelChangedEvent currentEvent in simulationFrame)
            {
                // Only GameChangedEvent instances are acted on; any other event on the game hub
                // passes through untouched.
                if (currentEvent is GameChangedEvent)
                {
                    HandleGameEvent((GameChangedEvent) currentEvent);
                }
            }
        }

        private void HandleGameEvent(GameChangedEvent gameChangedEvent)
        {
            CurrentPlayer.OnGameChangedEvent(gameChangedEvent);

            if (gameChangedEvent is HomeGemShouldMoveEvent)
            {
                HandleHomeGemShouldMoveEvent((HomeGemShouldMoveEvent) gameChangedEvent);
            }
        }
		
		private void HandleTurnCompleteEvent(BoardChangedEvent boardChangedEvent)
		{
			if (LevelLimiter != null)
			{
				LevelLimiter.TurnEnded(CurrentPlayer);
			}

			// Computed for the player who just moved, before the index advances; a finished game
			// stops the next player's announcement, but the mechanics still run and are told that
			// the turn was prevented.
			bool turnPrevented = (LevelLimiter != null && LevelLimiter.GameCompletionState != CommonTypes.GameCompletionState.INCOMPLETE) ||
									CurrentPlayer.LevelMode.GameCompletionState != CommonTypes.GameCompletionState.INCOMPLETE;

			_currentPlayerIndex = (_currentPlayerIndex + 1) % LevelDescription.PlayerCount;

            if (LevelDescription.PlayerCount > 1 && !turnPrevented)
            { 
                _eventHub.EmitEventAndEndFrame(new ActivePlayerChangedEvent(CurrentPlayer), 2);
            }
			
			foreach(EndOfTurnMechanic endOfTurnMechanic in _endOfTurnMechanics)
				endOfTurnMechanic.Run(turnPrevented);
			
			// An index back at 0 means every player has moved once: with 2 players, index 1 goes
			// to 0 and the round ends; with 1 player every turn ends a round. This is where a turn
			// limiter spends a turn.
			if (_currentPlayerIndex == 0)
			{
				if (LevelLimiter != null)
				{
					LevelLimiter.RoundEnded();
				}
							
				// RoundIndex is posted with its value before the increment, so the first round
				// reports 0.
				_eventHub.EmitEventAndEndFrame(new RoundCompleteEvent(RoundIndex++), 2);
			}
		}

		private void HandleHomeGemShouldMoveEvent(HomeGemShouldMoveEvent homeGemShouldMoveEventEvent)
		{
			Board.UpdateHomeTargetPosition(homeGemShouldMoveEventEvent.DestinationPosition, homeGemShouldMoveEventEvent.SourcePosition, homeGemShouldMoveEventEvent.MovesFromDestination);
			// The board is moved before HomeGemLastMoveEvent is emitted so listeners see the new
			// position.
			_eventHub.EmitEventAndEndFrame(new HomeGemLastMoveEvent(homeGemShouldMoveEventEvent.MovesFromDestination), 2);
		}
		#endregion

		public void SetSeed(int seed)
		{
			_random.Reseed(seed);
		}


		/// <summary>
		/// Only valid for turn-limited levels, since the cast throws InvalidCastException
		/// otherwise. Clearing _alreadyEndingGame lets the end-game checks run again once the
		/// limiter is back to INCOMPLETE.
		/// </summary>
		public void AwardExtraTurns(int turns)
		{
			GameRecording.AddExtraTurnsAwarded(turns);
			_alreadyEndingGame = false;
			TurnLevelLimiter tll = (TurnLevelLimiter)LevelLimiter;
			tll.AwardExtraTurns( turns );
		}

		/// <summary>
		/// Time-limited counterpart of AwardExtraTurns; the cast throws for any other limiter.
		/// </summary>
		public void AwardExtraTime( float time, bool stopTime)
		{
			GameRecording.AddExtraTimeAwarded(time);
			_alreadyEndingGame = false;
			TimeLevelLimiter tll = (TimeLevelLimiter)LevelLimiter;
			tll.AwardExtraTime(time, stopTime);
		}

		/// <summary>
		/// Only for boss battles; _bossActionsEndOfTurnMechanic is null elsewhere and this throws.
		/// </summary>
		public void ActivateBossShield(int shieldDeflects)
		{
			GameRecording.AddShield(shieldDeflects);
			_alreadyEndingGame = false;
			_bossActionsEndOfTurnMechanic.ShieldDeflects = shieldDeflects;
			_eventHub.EmitEventAndEndFrame(new ApplyShieldBoostEvent(), 2);
		}

		public void DeactivateShieldBoost()
		{
			_bossActionsEndOfTurnMechanic.ShieldDeflects = 0;
			_eventHub.EmitEventAndEndFrame(new RemoveShieldBoostEvent(), 2);
		}

        /// <summary>
        /// Hero-mode turns come from the limiter: the turns left for a turn limiter, otherwise its
        /// value divided by 5 with integer division, so 47 seconds left gives 9 and a
        /// NullLevelLimiter gives 0.
        /// </summary>
        public void GoBananas()
        {
			int turns = 0;
			if(LevelLimiter is TurnLevelLimiter)
			{
				turns = LevelLimiter.GetLevelLimiterValue();
			}
			else
			{
				turns = LevelLimiter.GetLevelLimiterValue()/5;
			}


			Board.StartHeroMode(turns);
        }

	    public void RespawnMoshlingAfterGlumping()
	    {
	        _alreadyEndingGame = false;
            Board.RespawnMoshlingAfterGlumping();
	    }
        /// <summary>
        /// Picks the respawn by level mode; in any mode other than Home or Dig only the ending flag
        /// is cleared.
        /// </summary>
        public void RespawnMoshlingAfterSludging()
        {
            _alreadyEndingGame = false;
            if (LevelDescription.LevelMode == LevelDescription.LevelModeType.Home)
            {
                Board.RespawnHomeTargetAfterSludging();
            }
            if (LevelDescription.LevelMode == LevelDescription.LevelModeType.Dig)
            {
                Board.RespawnDigVictoryAfterSludging();
            }
        }

        public void RespawnJellybenoAfterSludging()
        {
			_alreadyEndingGame = false;
            Board.RespawnJellybenoAfterSludging();
        }

        public void RespawnDroppableAfterSludging()
        {
			_alreadyEndingGame = false;
            Board.RespawnDroppableAfterSludging();
        }

		/// <summary>
		/// Debug commands only set static flags; the effect happens in the next Update call of a
		/// Game.
		/// </summary>
		[CommandHandler(Description = "Force The Winning Of The Game with some turns left")]
		private static void WinGameWithTurnsLeft(int turns)
		{
			_winGameTurnsLeft = turns;
			_winGameOnNextTurn = true;
		}

		[CommandHandler(Description = "Force The Winning Of The Game")]
		private static void WinGame()
		{
			// Resets the turn count to -1 so an earlier WinGameWithTurnsLeft value is not reused.
			_winGameTurnsLeft = -1;
			_winGameOnNextTurn = true;
		}

        [CommandHandler(Description = "Force The Winning Of The Game")]
        private static void LoseGame()
        {
            // Consumed in Update, where the loss is reported through the limiter's end reason.
            _loseGameOnNextTurn = true;
        }
	}
}
