namespace Match3
{
	using System;
	using System.Threading;
	using System.Collections.Generic;

	using CommonTypes;

	#if ENABLE_MOSHI
	using Moshi;
	#endif

	public class ModelInterface : IDisposable
	{
		private readonly bool _runSimulationMultithreaded;

		private object _gameMutex = new object();
		private Game _game;

		private readonly Queue<SimulationFrame> _frames = new Queue<SimulationFrame>();

		private readonly Queue<Action> _commandQueue = new Queue<Action>();
		private AutoResetEvent _commandQueueWaitHandle = new AutoResetEvent(false);
		private AutoResetEvent _gameFrameWaitHandle = new AutoResetEvent(false);

		private EventHub _eventHub = new EventHub();
		private Thread _thread;

		private bool _isBeingDisposed = false;

		private float _deltaTime;
		private bool _started;

		public EventHub EventHub { get { return _eventHub; } }

		public float LevelTimeRemaining
		{
			get
			{
				if (_game == null)
				{
					return 0;
				}

				TimeLevelLimiter timeLevelLimiter = _game.LevelLimiter as TimeLevelLimiter;
				if (timeLevelLimiter != null)
				{
					return timeLevelLimiter.TimeRemaining;
				}

				return 0;
			}
		}

		public float LevelTurnsRemaining
		{
			get
			{
				if (_game == null)
				{
					return 0;
				}

				TurnLevelLimiter turnLevelLimiter = _game.LevelLimiter as TurnLevelLimiter;
				if (turnLevelLimiter != null)
				{
					return turnLevelLimiter.TurnsRemaining;
				}

				return 0;
			}
		}

		public bool IsGameEnding
		{
			get
			{
				if (_game == null)
				{
					return false;
				}
				
				return _game.AlreadyEndingGame;
			}
		}

		public ModelInterface(LevelDescription levelDescription, bool multithreaded, bool recordBoardState, int randomSeed)
		{
			_runSimulationMultithreaded = multithreaded;
			
			EnqueueAction(() => SetupGame(levelDescription, recordBoardState, randomSeed));
			
			if (_runSimulationMultithreaded)
			{
				_thread = new Thread(ThreadMain)
				{
					Priority = ThreadPriority.BelowNormal,
					IsBackground = true
				};
			}
		}

		public void ApplyBoostLevelModifiers(BoostLevelModififiers boostLevelModififiers)
		{
			if (boostLevelModififiers.ExtraMoves > 0)
			{
				AwardExtraTurns(boostLevelModififiers.ExtraMoves);
			}

			if (boostLevelModififiers.ExtraTime > 0.0f)
			{
				AwardExtraTime(boostLevelModififiers.ExtraTime, false);
			}

			if (boostLevelModififiers.ExtraSuperGems > 0)
			{
				EnqueueAction(() => _game.Board.SpawnExtraSuperGems(boostLevelModififiers.ExtraSuperGems));
			}

			if (boostLevelModififiers.ShieldDeflects > 0)
			{
				ActivateShield(boostLevelModififiers.ShieldDeflects);
			}

			EnqueueAction(() => _game.GameRecording.SetPreGameBoosts(boostLevelModififiers.ExtraMoves, boostLevelModififiers.ExtraTime, boostLevelModififiers.ExtraSuperGems));
		}

		public void Update(float deltaTime)
		{
			if (_isBeingDisposed) return;
			EmitEnqueuedFrames(deltaTime);
			if (_isBeingDisposed) return;

			if (_runSimulationMultithreaded)
			{
				StartThreadIfNotAlreadyStarted();
			}
			else
			{
				_game.Update(_deltaTime);
			}
		}

		public void SetSeed(int seed)
		{
			EnqueueAction(() => _game.SetSeed(seed));
		}

		public void SwapGem(Vector2Int position1, Vector2Int position2)
		{
			EnqueueAction(() => _game.Board.Swap(position1, position2));
		}

		public void ResolveBoard()
		{
			EnqueueAction(() => _game.Board.ResolveBoard());
		}

		public void GoBananas()
		{
            EnqueueAction(() => _game.GoBananas());
		}

		public void UseHammerBoost(Vector2Int position, int damage)
		{
			EnqueueAction(() => _game.Board.DamageWithHammer(position, damage));
		}

		public void TeleportGems(Vector2Int position1, Vector2Int position2)
		{
			EnqueueAction(() => _game.Board.TeleportSwap(position1, position2));
		}

		public void LockTile(Vector2Int position, int lockCount)
		{
			EnqueueAction(() => _game.Board.LockTile(position, lockCount));
		}

		public Game GetClonedGameState()
		{
			lock (_gameMutex)
			{
				return _game.Clone();
			}
		}

		public Recording.Recording GetClonedGameRecording()
		{
			if (_game == null)
			{
				return null;
			}
			if (_game.GameRecording == null)
			{
				return null;
			}
			return _game.GameRecording.Clone();
		}
		
		public void RestoreGameState(Game game)
		{
			lock (_gameMutex)
			{
				if (_game != null)
				{
					_game.EventHub.ModelChangedDelegate -= OnModelChangedDelegate;
				}

				_game = game;
				_game.EventHub.ModelChangedDelegate += OnModelChangedDelegate;

				_game.EventHub.EmitEvent(new ClearBoardEvent());
				_game.EventHub.EmitEvent(new TilesCreatedEvent(game.Board.BoardState));
				
				foreach (Tile tile in _game.Board.BoardState)
				{
					if (tile.Gem != null)
					{
						_game.EventHub.EmitEvent(new GemSpawnedEvent(tile.Gem, tile.Position, GemSpawnedEvent.CauseOfSpawn.BoardSetup));
					}
				}
				
				_game.EventHub.EndFrame(null);
				
				_game.Board.PossibleMatches.Update();
				_game.Board.PossibleMatches.EmitNewPossibleMatchesEvent();
			}
		}

		public void AwardExtraTurns(int turns)
		{
			EnqueueAction(() => _game.AwardExtraTurns(turns));
		}

		public void ActivateShield(int shieldDeflects)
		{
			EnqueueAction(() => _game.ActivateBossShield(shieldDeflects));
		}
		
		public void DeactivateShield()
		{
			EnqueueAction(() => _game.DeactivateShieldBoost());
		}

		public void AwardExtraTime(float time, bool stopTime)
		{
			EnqueueAction(() => _game.AwardExtraTime(time, stopTime));
		}

		public void ReshuffleBoard()
		{
			EnqueueAction(() => _game.Board.ReshuffleBoard(wasABoost: true));
		}

		#region Token Power-ups
		public void DeglumpMoshling()
		{
			EnqueueAction(() => _game.RespawnMoshlingAfterGlumping());
		}

		public void DesludgeMoshling()
		{
			EnqueueAction(() => _game.RespawnMoshlingAfterSludging());
		}

		public void DesludgeJellybeno()
		{
			EnqueueAction(() => _game.RespawnJellybenoAfterSludging());
		}

		public void DesludgeDroppable()
		{
			EnqueueAction(() => _game.RespawnDroppableAfterSludging());
		}
		#endregion Token Power-ups

		private void SetupGame(LevelDescription levelDescription, bool recordBoardState, int randomSeed)
		{
			lock (_gameMutex)
			{
				var eventHub = new EventHub();
				eventHub.ModelChangedDelegate += OnModelChangedDelegate;

				_game = new Game(levelDescription, eventHub, recordBoardState, randomSeed);
			}
		}

		private void EmitEnqueuedFrames(float deltaTime)
		{
			lock (_frames)
			{
				_deltaTime = deltaTime;
				
				while (_frames.Count > 0 && !_isBeingDisposed)
				{
					SimulationFrame simulationFrame = _frames.Dequeue();

					foreach (ModelChangedEvent modelChangedEvent in simulationFrame)
					{
						_eventHub.EmitEvent(modelChangedEvent);
					}

					_eventHub.EndFrame(simulationFrame);
				}
				_frames.Clear();
			}
			_gameFrameWaitHandle.Set();
		}

		private void StartThreadIfNotAlreadyStarted()
		{
			if (!_started)
			{
				_thread.Start();
				_started = true;
			}
		}

		private void EnqueueAction(Action action)
		{
			if (!_runSimulationMultithreaded)
			{
				action();
				return;
			}

			lock (_commandQueue)
			{
				_commandQueue.Enqueue(action);
			}
			_commandQueueWaitHandle.Set();
		}

		private void OnModelChangedDelegate(SimulationFrame simulationFrame)
		{
			lock (_frames)
			{
				_frames.Enqueue(simulationFrame);
			}
		}

		void ThreadMain()
		{
			WaitHandle[] waitHandles = new WaitHandle[]
			{
				_commandQueueWaitHandle,
				_gameFrameWaitHandle
			};

			while (!_isBeingDisposed)
			{
				WaitHandle.WaitAny(waitHandles);

				lock (_commandQueue)
				{
					while (_commandQueue.Count != 0)
					{
						Action action = _commandQueue.Dequeue();
						lock (_gameMutex)
						{
							action();
						}
					}
				}

				lock (_gameMutex)
				{
					if (_deltaTime > 0)
					{
						_game.Update(_deltaTime);
						_deltaTime = 0;
					}
				}
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			_isBeingDisposed = true;
			_commandQueueWaitHandle.Set();
		}
		#endregion
	}
}
