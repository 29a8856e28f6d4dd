using System;
using UnityEngine;

namespace Match3
{
	/// <summary>
	/// The view of one game: it builds the board view under the game root, plays the board intro
	/// (HUD and board slide in, with any before/after-intro tutorial), and tells the controller when
	/// the intro is over (BoardIntroComplete, which opens boost selection) and when the game may
	/// start (GameReadyToStartCallback, once the boosts are chosen). It passes on the model events
	/// once the board has shown them, and the board's top-row changes to the game visuals.
	/// </summary>
	public class GameView : IDisposable
	{
		private readonly LevelDescription _levelDescription;
		private BoardEventSystem _boardEventSystem;
		private bool _introHappening;
		private bool _inBoostSelect;

		public event Action<int, bool> BoardTopRowChanged = delegate { };
		public event Action BoardIntroComplete = delegate { };
		public event Action GameReadyToStartCallback = delegate { };
		public event Action<ModelChangedEvent> ModelChangedEventViewed = delegate { };

		public AnimatedBoardView BoardView { get; private set; }

		public GameView(GameObject root, LevelDescription levelDescription, BoardEventSystem boardEventSystem)
		{
			_levelDescription = levelDescription;
			BoardView = new AnimatedBoardView(levelDescription, root);
			BoardView.TopRowChanged += OnBoardViewTopRowChanged;
			if (boardEventSystem != null)
			{
				ListenToModelChangedEventsViewed(boardEventSystem);
			}
		}

		public bool IsIntroHappening()
		{
			return _introHappening;
		}

		public bool IsInBoostSelect()
		{
			return _inBoostSelect;
		}

		/// <summary>
		/// Starts the intro; a before-intro tutorial for the level plays first.
		/// </summary>
		public void Init()
		{
			_introHappening = true;
			_inBoostSelect = false;
			BoardView.IntroIsHappening = true;

			TutorialData tutorial = GetUnseenTutorial(TutorialData.TutorialDataTrigger.BEFORE_LEVEL_INTRO);
			if (tutorial != null)
			{
				TutorialView.SetupFromGameView(delegate { }, tutorial, this, PlayIntro);
			}
			else
			{
				PlayIntro();
			}
		}

		private void PlayIntro()
		{
			// The top bar slides in with the in-game boost buttons.
			if (TopBarWindow.Instance != null)
			{
				TopBarWindow.Instance.ShowForGameIntro(null);
			}
			GameVisuals gameVisuals = SingletonBehaviour<GameVisuals>.Instance;
			if (gameVisuals == null)
			{
				IntroFinished();
				return;
			}
			gameVisuals.ShowHUD(null);
			gameVisuals.ShowGameBoard(IntroFinished);
		}

		private void IntroFinished()
		{
			if (!_introHappening)
			{
				return;
			}
			_introHappening = false;
			BoardView.IntroIsHappening = false;
			BoardView.SetViewDirty();

			TutorialData tutorial = GetUnseenTutorial(TutorialData.TutorialDataTrigger.AFTER_LEVEL_INTRO);
			if (tutorial != null)
			{
				TutorialView.SetupFromGameView(delegate { }, tutorial, this, StartBoostSelect);
			}
			else
			{
				StartBoostSelect();
			}
		}

		private void StartBoostSelect()
		{
			_inBoostSelect = true;
			BoardIntroComplete();
		}

		/// <summary>
		/// The pre-game boosts are chosen (or skipped): the game may start.
		/// </summary>
		public void BoostsSelected()
		{
			_inBoostSelect = false;
			GameReadyToStartCallback();
		}

		public void ListenToModelChangedEventsViewed(BoardEventSystem boardEventSystem)
		{
			if (_boardEventSystem == boardEventSystem)
			{
				return;
			}
			if (_boardEventSystem != null)
			{
				_boardEventSystem.ModelChangedEventViewed -= OnModelChangedEventViewed;
			}
			_boardEventSystem = boardEventSystem;
			if (_boardEventSystem != null)
			{
				_boardEventSystem.ModelChangedEventViewed += OnModelChangedEventViewed;
			}
		}

		private void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
		{
			// A finished swap ends a tutorial stage that waits for one.
			if (modelChangedEvent is SwapCompleteEvent && TutorialView.Instance != null && TutorialView.Instance.IsOpen())
			{
				TutorialView.Instance.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.SWAP);
			}
			ModelChangedEventViewed(modelChangedEvent);
		}

		private void OnBoardViewTopRowChanged(int rowIndex)
		{
			// Rows scroll in animated once the intro is over; during the intro the board jumps.
			BoardTopRowChanged(rowIndex, !_introHappening);
		}

		/// <summary>
		/// The game visuals finished moving the board to a new top row.
		/// </summary>
		public void BoardScrollComplete()
		{
			BoardView.ForceBoardClippingUpdate();
		}

		/// <summary>
		/// After a scroll, a dig level that reached its last rows may have a tutorial to show.
		/// </summary>
		public void NotifyTutorialOfRowChange()
		{
			if (BoardView.MaxVisibleBounds.y < BoardView.GridSize.height - 1)
			{
				return;
			}
			TutorialData tutorial = GetUnseenTutorial(TutorialData.TutorialDataTrigger.DUG_TO_LAST_LEVEL);
			if (tutorial != null)
			{
				TutorialView.SetupFromGameView(delegate { }, tutorial, this);
			}
		}

		private TutorialData GetUnseenTutorial(TutorialData.TutorialDataTrigger trigger)
		{
			TutorialManager tutorialManager = SingletonBehaviour<TutorialManager>.Instance;
			if (tutorialManager == null || _levelDescription == null)
			{
				return null;
			}
			return tutorialManager.GetUnseenTutorial(_levelDescription.UniqueLevelName, trigger);
		}

		public void Update()
		{
			BoardView.Update();
		}

		public void ResetForRetry()
		{
			_introHappening = false;
			_inBoostSelect = false;
			BoardView.ResetForRetry();
			if (SingletonBehaviour<GameVisuals>.Instance != null)
			{
				SingletonBehaviour<GameVisuals>.Instance.ResetForRetry();
			}
		}

		public void Dispose()
		{
			ListenToModelChangedEventsViewed(null);
			BoardView.TopRowChanged -= OnBoardViewTopRowChanged;
			BoardView.Dispose();
		}
	}
}
