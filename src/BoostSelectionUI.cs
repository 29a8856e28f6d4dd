/*
 * Runs the pre-level window that shows the boost buttons suited to the level's limiter and starts
 * the level when Play is pressed. SetupAndOpen opens it on the game window stack, and Setup stores
 * the level and play callback and turns board hints off. OnWindowOpen disables Play, lays out the
 * buttons and subscribes to boost unlocks. It also moves the settings button's collider to this
 * window's depth, then enables Play once any transition ends. Pressing Play either runs three
 * flying effects before closing or closes at once. OnWindowClose undoes the collider move, the
 * subscriptions and the hint change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Match3;

[ScenePrefab]
public class BoostSelectionUI : UIWindow<BoostSelectionUI>
{
	// Inspector variables
	public UILabel _LevelObjectiveLabel;
	public GameObject _PlayButton;
	public BoostButton _ExtraMovesButton;
	public BoostButton _ExtraTimeButton;
	public BoostButton _SuperGemsButton;
	public Transform _LevelLimiterPosition;
	/// <summary>
	/// ShowNextParticleEffect reads entries 0, 1 and 2 in turn, so this list needs at least three
	/// entries whenever a time or moves boost is active.
	/// </summary>
	public List<FlyingParticleEffect> _LimiterUpdateEffect = new List<FlyingParticleEffect>();
	/// <summary>
	/// Handed to Fly as its speed argument for every effect in the chain.
	/// </summary>
	public float _LimiterUpdateEffectSpeed = 100.0f;

	// Private variables
	// Callback for completing window, to be called after fading out
	private System.Action _playLevelAction;

	// Level info for which this window will interact with.
	private LevelDescription _levelDescription;
	
	// Number of particle effects triggered by the user on the PLAY button press
	private int _particlesShown;

	// Game object used to position the settings button properly
	private GameObject _pauseButtonPositioned;
	// Previous button click collider depth for the settings button
	private float _pauseButtonPreviousColliderDepth;

	public override bool ShouldUseBlur { get { return false; } }

	public override bool ShouldForceBlurWhenCoveredByBlurrer { get { return true; } }

	/// <summary>
	/// Effects start hidden; each one is shown only while ShowNextParticleEffect is flying it.
	/// </summary>
	protected override void Awake()
	{
		// Deactivate effects if active
		foreach (FlyingParticleEffect limitUpdateEffect in _LimiterUpdateEffect)
		{
			limitUpdateEffect.gameObject.SetActive(false);
		}
		base.Awake();
	}
	
	public static void SetupAndOpen(LevelDescription levelDescription, System.Action playLevelAction)
	{
		// The second argument runs Setup on the opened instance. playLevelAction is also passed
		// last, which per the note in CloseWindowWhenQuitting is what a close runs unless
		// WindowCloseCallback is replaced.
		OpenUIWindow(
			SingletonBehaviour<WindowStackController>.Instance.GameWindowStack,
			boostSelectionUI => {
				((BoostSelectionUI)boostSelectionUI).Setup(levelDescription, playLevelAction);
			},
			a => { return; },
			playLevelAction
			);
	}
	
	void Setup(LevelDescription levelDescription, System.Action playLevelAction)
	{
		// Based on current level info, this method sets the window's info text
		// and button panels.

		_levelDescription = levelDescription;
		_playLevelAction = playLevelAction;
		// The key is built from the mode name upper-cased; a mode whose ToString is "Foo" gives
		// "GAME_MODE_DESCRIPTION_FOO".
		_LevelObjectiveLabel.locaKey = "GAME_MODE_DESCRIPTION_" + levelDescription.LevelMode.ToString().ToUpper();

		// Hints stay off while this window is up, and OnWindowClose turns them back on. The null
		// checks let the window open without a board.
		if (SingletonBehaviour<Match3Controller>.Instance != null)
		{
			if (SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView != null)
			{
				SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.ShouldShowHint = false;
			}
		}
	}
	
	public void CloseWindowWhenQuitting()
	{
		// Make sure other UIWindows are closed
		if (BuyItemUI.IsUIWindowOpen()) BuyItemUI.CloseUIWindow();
		if (MultipleBoostPurchaseUI.IsUIWindowOpen()) MultipleBoostPurchaseUI.CloseUIWindow();
		if (BoostInstructionsUI.IsUIWindowOpen()) BoostInstructionsUI.CloseUIWindow();

		// Closing the window calls playLevelAction by default, so avoid that happening.
		WindowCloseCallback = () => { return; };
		CloseUIWindow();
	}

	#region UIWindow.
	public override void OnWindowOpen()
	{
		base.OnWindowOpen();
		// Play stays disabled until OpenWindowActions runs after the transition, so a tap during
		// the transition cannot start the level.
		_PlayButton.GetComponent<UIButton>().isEnabled = false;
		// Deactivate effects by default
		foreach (FlyingParticleEffect limitUpdateEffect in _LimiterUpdateEffect)
		{
			limitUpdateEffect.gameObject.SetActive(false);
		}
		// Each open adds this handler, so the matching removal in OnWindowClose must run to avoid
		// stacked handlers.
		SingletonBehaviour<TutorialManager>.Instance.BoostTypeIsUnlocked += BoostTypeIsUnlocked;
		SetupBoostButtons();
		// Restarts the effect chain at index 0 for this opening.
		_particlesShown = 0;

		// Setup the pause button so that it appears over the BoostSelectionUI
		if (TopBarWindow.Instance != null && TopBarWindow.Instance._SettingsButton != null)
		{
			// A temporary object is placed at the settings button's local position under the same
			// parent, then pushed to this window's world z.
			if (_pauseButtonPositioned == null)
			{
				_pauseButtonPositioned = new GameObject("PauseButtonPosition");
				_pauseButtonPositioned.transform.SetParentMaintainingTransform(TopBarWindow.Instance._SettingsButton.transform.parent);
			}
			_pauseButtonPositioned.transform.localPosition = TopBarWindow.Instance._SettingsButton.transform.localPosition;
			Vector3 pausedPosition = _pauseButtonPositioned.transform.position;
			pausedPosition.z = transform.position.z;
			_pauseButtonPositioned.transform.position = pausedPosition;
			// Example: temporary local z -5 and button local z 0 give -5, so the collider centre
			// moves from z 0 to z -5, level with this window, and still takes touches.
			float difDepths = _pauseButtonPositioned.transform.localPosition.z - TopBarWindow.Instance._SettingsButton.transform.localPosition.z;
			BoxCollider boxCollider = TopBarWindow.Instance._SettingsButton.GetComponent<BoxCollider>();
			// Saved so OnWindowClose can put the collider centre back.
			_pauseButtonPreviousColliderDepth = boxCollider.center.z;
			Vector3 newColliderPosition = boxCollider.center;
			newColliderPosition.z += difDepths;
			boxCollider.center = newColliderPosition;
			Destroy(_pauseButtonPositioned);
			_pauseButtonPositioned = null;
		}

		// With a transition, enabling Play and the tutorial check wait for SetupTransition's
		// callback.
		if (_useTransition)
		{
			SetupTransition(_TransitionInAnim, OpenWindowActions);
		}
		else
		{
			OpenWindowActions();
		}
	}

	void OpenWindowActions()
	{
		// Load tutorial data if present
		TutorialData tutorialData = SingletonBehaviour<TutorialManager>.Instance.GetUnseenTutorial(_levelDescription.UniqueLevelName,
		                                                                                            TutorialData.TutorialDataTrigger.OPEN_PRE_LEVEL_UI);
		// A tutorial appears only if one unseen for this level has the OPEN_PRE_LEVEL_UI trigger.
		if (tutorialData != null)
		{
			TutorialView.SetupFromPreLevelUI(tutorialData);
		}

		_PlayButton.GetComponent<UIButton>().isEnabled = true;
		
		// Removed again in PlayButtonPressed and OnWindowClose; removing a delegate that is not
		// attached does nothing, so both removals can run.
		UIEventListener.Get(_PlayButton.gameObject).onClick += PlayButtonPressed;
	}
	
	public override void OnWindowClose()
	{
		base.OnWindowClose();

		// Set back the settings button state
		if (TopBarWindow.Instance != null && TopBarWindow.Instance._SettingsButton != null)
		{
			BoxCollider boxCollider = TopBarWindow.Instance._SettingsButton.GetComponent<BoxCollider>();
			Vector3 newColliderPosition = boxCollider.center;
			newColliderPosition.z = _pauseButtonPreviousColliderDepth;
			boxCollider.center = newColliderPosition;
		}
		
		SingletonBehaviour<TutorialManager>.Instance.BoostTypeIsUnlocked -= BoostTypeIsUnlocked;
		UIEventListener.Get(_PlayButton.gameObject).onClick -= PlayButtonPressed;
		if (SingletonBehaviour<Match3Controller>.Instance != null)
		{
			if (SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView != null)
			{
				SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.ShouldShowHint = true;
			}
		}
		
	}
	#endregion

	#region Boosts.
	/// <summary>
	/// Time levels show only extra time, Turns levels only extra moves, and any other limiter hides
	/// both; super gems always show.
	/// </summary>
	private void SetupBoostButtons()
	{
		_ExtraMovesButton.Init(SingletonBehaviour<BoostManager>.Instance);
		_ExtraTimeButton.Init(SingletonBehaviour<BoostManager>.Instance);
		_SuperGemsButton.Init(SingletonBehaviour<BoostManager>.Instance);
		if (_levelDescription.LimiterType == LevelDescription.LevelLimiterType.Time)
		{
			_ExtraTimeButton.gameObject.SetActive(true);
			_ExtraMovesButton.gameObject.SetActive(false);
		}
		else if (_levelDescription.LimiterType == LevelDescription.LevelLimiterType.Turns)
		{
			_ExtraTimeButton.gameObject.SetActive(false);
			_ExtraMovesButton.gameObject.SetActive(true);
		}
		else
		{
			_ExtraTimeButton.gameObject.SetActive(false);
			_ExtraMovesButton.gameObject.SetActive(false);
		}
		_SuperGemsButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Runs on an unlock while the window is open and applies the same limiter rule as
	/// SetupBoostButtons; other boost types are ignored.
	/// </summary>
	void BoostTypeIsUnlocked(BoostType boostType)
	{
		switch (boostType)
		{
		case BoostType.EXTRA_TIME:
			if (_levelDescription.LimiterType == LevelDescription.LevelLimiterType.Time)
			{
				_ExtraTimeButton.gameObject.SetActive(true);
			}
			break;
		case BoostType.EXTRA_TURNS:
			if (_levelDescription.LimiterType == LevelDescription.LevelLimiterType.Turns)
			{
				_ExtraMovesButton.gameObject.SetActive(true);
			}
			break;
		case BoostType.SUPER_BOOST:
			_SuperGemsButton.gameObject.SetActive(true);
			break;
		}
	}

	#endregion

	/// <summary>
	/// Waits two seconds in AcceptUI, then takes the same path as a tap.
	/// </summary>
	public void ExternalPlayButtonPressed()
	{
		StartCoroutine(AcceptUI());
	}
	
	private IEnumerator AcceptUI()
	{
		yield return new WaitForSeconds(2.0f);
		PlayButtonPressed(null);
	}

	private void PlayButtonPressed(GameObject obj)
	{
		// Unsubscribing first means a second tap during the effect chain cannot start it again.
		UIEventListener.Get(_PlayButton.gameObject).onClick -= PlayButtonPressed;
		if (_ExtraTimeButton.IsVisuallyActive || _ExtraMovesButton.IsVisuallyActive)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_ADDFIVE);
			ShowNextParticleEffect();
		}
		else
		{
			CloseWindowAndPlayLevel();
		}
	}

	void ShowNextParticleEffect()
	{
		// Trace: count 0 flies effect 0 and becomes 1, so its callback chains on. Effect 1 makes
		// it 2 and chains again. Effect 2 makes it 3, and its callback closes and plays, so
		// exactly three effects run.
		FlyingParticleEffect flyingParticleSystem = _LimiterUpdateEffect[_particlesShown];
		_particlesShown++;
		System.Action<FlyingParticleEffect> particleSystemCompleteCallback;
		if (_particlesShown < 3)
		{
			particleSystemCompleteCallback = effect => {
				flyingParticleSystem.gameObject.SetActive(false);
				ShowNextParticleEffect();
			};
		}
		else
		{
			particleSystemCompleteCallback = effect => {
				flyingParticleSystem.gameObject.SetActive(false);
				CloseWindowAndPlayLevel();
			};
		}
		flyingParticleSystem.gameObject.SetActive(true);
		// The start point is the extra time button's local position, whichever limiter button is
		// showing.
		flyingParticleSystem.Fly(_ExtraTimeButton.transform.localPosition,
		                         _LevelLimiterPosition.localPosition,
		                         _LimiterUpdateEffectSpeed,
		                         particleSystemCompleteCallback);
	}

	void CloseWindowAndPlayLevel()
	{
		// Setting the callback before closing makes the close run the play action;
		// CloseWindowWhenQuitting sets a no-op instead.
		WindowCloseCallback = _playLevelAction;
		CloseUIWindow();
	}


	/// <summary>
	/// Back is ignored, so the window leaves only through Play or CloseWindowWhenQuitting.
	/// </summary>
	public override bool IgnoresBackButton
	{
		get
		{
			return true;
		}
	}
}
