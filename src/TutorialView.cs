/*
 * Overlay window that plays a tutorial as a series of stages. One of three static entry points
 * opens it or reuses it, then calls Setup, which resets the stage index and advances to stage 0.
 * Each stage is driven through a small state machine by chained alpha tweens: background, then
 * content and text, then the continue button, then ALL_VISIBLE. A stage ends when StageEndTrigger
 * receives the stage's trigger, from a screen tap, a board touch or outside code. After the last
 * stage, the window commits temporary bonuses and boosts and closes itself, and OnWindowClose
 * restores touch and hint settings.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Match3;
using CommonTypes;

/*
 * Tutorial window
 */

[ScenePrefab]
[Dependency(typeof(BoostManager))] // a finished tutorial commits its boosts, also on the world map
public class TutorialView : UIWindow<TutorialView> 
{
	/// <summary>
	/// Stages move forward in this order. SHOW_CONTINUE_BUTTON is used only by stages that end on a
	/// screen tap, and taps count only in ALL_VISIBLE.
	/// </summary>
	private enum TutorialStageState
	{
		INIT,
		FADE_IN_BACKGROUND,
		SHOW_POPUP_AND_GESTURING,
		SHOW_CONTINUE_BUTTON,
		ALL_VISIBLE,
		FADE_OUT_ALL,
		FINISHED
	}

    /// <summary>
    /// Seconds for every alpha tween in TweenAlpha, so fades started together also finish together.
    /// </summary>
    private const float FADE_TIME = 0.2f;
	// main parent going to hold all of the content on this view
	public GameObject _RootToAddContentTo;

	public BoxCollider _FullScreenTouchCollider;
	public Collider _ContinueButtonCollider;
	public float _TextAndCharacterWidth = 520.0f;
	public float _TextAndCharacterHeight = 200.0f;
	/// <summary>
	/// Compared against the label's text length in characters in SetupText.
	/// </summary>
	public int _SpeechBubbleExpanstionThreshold = 200;
	public float _BaseSpeechBubbleHeight = 128.0f;
	public float _ExpandedSpeechBubbleHeight = 148.0f;
	public UIPanel _TutorialTextPanel;
	public UIPanel _ContinueButtonPanel;
	public UIPanel _ContentPanel;
	public UILabel _TextLabel;
	public GameObject _TutorialPanelGO;
	public GameObject _TutorialFingerPrefab;
	public UISprite _FocusCorners;
	public GameObject _EllieRoot;
	public GameObject _EllieSprite;
	public GameObject _SpeechBubbleRoot;
	public GameObject _SpeechBubble;
	public GameObject _ContinueButton;
	
	private GameObject _bgGO;
	private TutorialBG _bg;
	private Vector3 _baseContinueButtonPosition;

	public Vector2 _AnchorOffset;
	public Vector2 _HighlightOffset;
	public Vector2 _HighlightPadding;
	
	private TutorialFinger _TutorialFinger;
	private TutorialStageView _stageView;
	private TutorialStageData _tutorialStage;
	private TutorialData _tutorial;
	private GameView _gameView;
	/// <summary>
	/// Starts at -1 so the first increment in ProgressTutorialStage selects stage 0.
	/// </summary>
	private int _tutorialStageIndex = -1;
	private TutorialStageState _tutorialStageState;
	private bool _promptSet = false;
	private Vector3 _promptTarget;

	public TutorialStageData CurrentTutorialStage
	{
		get { return _tutorialStage; }
	}

	public bool HasRunningTutorialStage
	{
		get { return (_tutorialStage != null); }
	}

	public float CurrentLandscapeAnchorSpacing
	{
		get { return _tutorialStage.AnchorSpacing; }
	}

	public float CurrentPortraitAnchorSpacing
	{
		get { return _tutorialStage.AnchorPortraitSpacing; }
	}

	// setting tutorials
	public static void SetupFromGameView(System.Action completeAction, TutorialData tutorial, GameView gameView, Action closeAction = null)
	{
        // When the window is already open, the tutorial restarts at once, and completeAction is
        // not called and closeAction is not attached.
        if (UIWindow<TutorialView>.IsUIWindowOpen()) {
            SingletonBehaviour<TutorialView>.Instance.Setup(tutorial, gameView);
		} else {
             if (closeAction == null)
             {
                 closeAction = delegate { };
             }
			UIWindow<TutorialView>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, delegate(object obj)
			{
				// nothing needed before opening
			}, delegate(object obj)
			{
				// on open
	            ((TutorialView)obj).Setup(tutorial, gameView);
				// Runs only after Setup has started the first stage, not when the window is
				// reused.
				completeAction();
			}, closeAction);
	    }
	}
	
	public static void SetupFromPreLevelUI(TutorialData tutorial)
	{
        if (UIWindow<TutorialView>.IsUIWindowOpen()) {
            SingletonBehaviour<TutorialView>.Instance.Setup(tutorial, null);
		} else {
			UIWindow<TutorialView>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, delegate(object obj)
			{
				// nothing needed before opening
			}, delegate(object obj)
			{
				// on open
		    	((TutorialView)obj).Setup(tutorial, null);
			}, delegate 
			{
				// nothing needed when closing
			});	
		}
	}
	
	/// <summary>
	/// onComplete is passed as the close callback, so it runs when the window closes, not when it
	/// opens.
	/// </summary>
	public static void SetupFromWorldMap(TutorialData tutorial, Action onComplete)
	{
        if (UIWindow<TutorialView>.IsUIWindowOpen()) {
        	SingletonBehaviour<TutorialView>.Instance.Setup(tutorial, null);
		} else {
			UIWindow<TutorialView>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, delegate(object obj)
			{
				// nothing needed before opening
			}, delegate(object obj)
			{
				// on open
    			((TutorialView)obj).Setup(tutorial, null);
			}, onComplete);
		}
    }
	
	/// <summary>
	/// With a live instance, the transition-out is completed, the window is unloaded and the
	/// singleton is destroyed before the action runs. Without one, the action runs straight away.
	/// </summary>
	private static void DoOnClose(Action actionOnClose)
	{
		if (TutorialView.Instance != null)
		{
			TutorialView.Instance.TransitionOutComplete();
			TutorialView.Instance.UnLoad();
			DependableSingleton.Destroy(typeof(TutorialView), delegate 
			{ 
				actionOnClose();
			});
		}
		else
		{
			actionOnClose();
		}
	}
	
	private void Setup(TutorialData tutorial, GameView gameView)
	{
		
		_tutorial = tutorial;
		_gameView = gameView;
		// Resetting here lets a reused window replay a new tutorial from its first stage.
		_tutorialStageIndex = -1;
		if (_bgGO == null) // attempt to fix ghost tutorial bug
    	{
    		CreateBG();
    	}
		// Everything starts hidden. TransitionInTutorialStage turns the panels and background back
		// on after the stage delay.
		_TutorialTextPanel.gameObject.SetActive(false);
		_bgGO.SetActive(false);		
		_ContentPanel.gameObject.SetActive(false);
		
		if (_gameView != null && _gameView.BoardView != null)
		{
			// Hints would compete with the tutorial's own highlights. Cleanup turns them back on.
			_gameView.BoardView.ShouldShowHint = false;
		}
		
		ProgressTutorialStage();
	}

	protected override void Awake ()
	{
		// TUTORIAL SPECIFIC
		UseTransition(false);
		// Stored once, so SetupText always offsets from this base position and repeated calls do
		// not add up.
		_baseContinueButtonPosition = _ContinueButton.transform.localPosition;
		
		// Sized to the camera so that a tap anywhere counts as a press. Both colliders lead to
		// VisualsPressed, which ignores presses until the stage is fully shown.
		_FullScreenTouchCollider.size = new Vector3(Defines.CAMERA_WIDTH, Defines.CAMERA_HEIGHT, 1);
		UIEventListener.Get(_FullScreenTouchCollider.gameObject).onClick += delegate(GameObject g) 
		{
			VisualsPressed();
		};
		
		UIEventListener.Get(_ContinueButtonCollider.gameObject).onClick += delegate(GameObject g)
		{
			VisualsPressed();
		};
		
		base.Awake();
	}

	public void ShowSwapFinger(Vector3 startPosition, Vector3 endPosition)
	{
		if (_TutorialFinger == null)
		{
			// The finger is made on first use and kept until CleanupSwapFinger destroys it.
			GameObject obj = (GameObject)Instantiate(_TutorialFingerPrefab);
			_TutorialFinger = obj.GetComponent<TutorialFinger>();
			// Reparented under the content root, and its layer is matched so that the same UI
			// camera draws it.
			_TutorialFinger.transform.SetParentMaintainingTransform(_RootToAddContentTo.transform);
			_TutorialFinger.gameObject.SetLayerRecursively(_RootToAddContentTo.layer);
		}
		if (_TutorialFinger != null)
		{
			_TutorialFinger.DoFinger(startPosition, endPosition);
		}
	}

	public void ShowPromptFingerAfterDelay(Vector3 target, float delay)
	{
		_promptSet = true;
		_promptTarget = target;
		// Invoke looks up the method by name, so renaming ShowPromptFinger breaks this call
		// silently.
		Invoke("ShowPromptFinger", delay);
	}

	private void ShowPromptFinger()
	{
		// CleanupSwapFinger clears the flag, so a delayed call that lands after cleanup draws
		// nothing.
		if (_promptSet)
		{
			// The finger starts 10 units below the target and swipes up onto it.
			Vector3 promptPos = new Vector3(_promptTarget.x, _promptTarget.y - 10.0f, _promptTarget.z);
			ShowSwapFinger(promptPos, _promptTarget);
		}
	}

	public void ShowFocusCorners(Vector3 startPosition, Vector3 endPosition)
	{
		if (_FocusCorners != null)
		{
			// Corners are centred between the two points and scaled to span them plus a margin.
			// For example, start (0,0) and end (100,0) give centre (50,0) and scale (184, 80).
			// Equal points give just the 84 by 80 margin.
			Vector3 position = startPosition + (endPosition - startPosition) * 0.5f;
			position.z = _FocusCorners.transform.localPosition.z;
			float scaleX = Math.Abs(endPosition.x - startPosition.x);
			float scaleY = Math.Abs(endPosition.y - startPosition.y);
			_FocusCorners.transform.localScale = new Vector3(scaleX > 0.0f ? scaleX + 84.0f : 84.0f, scaleY > 0.0f ? scaleY + 80.0f : 80.0f, _FocusCorners.transform.localScale.z);
			_FocusCorners.transform.localPosition = position;
			_FocusCorners.gameObject.SetActive(true);
		}
	}

	// TUTORIAL SPECIFIC
	public void StageEndTrigger(TutorialStageData.TutorialStageEndTrigger stageEndTrigger, bool requiresTransition = true)
	{
		// Triggers that don't match the current stage are ignored, so stray events from the game
		// cannot skip stages.
		if (_tutorialStage != null && _tutorialStage.StageEndTrigger == stageEndTrigger)
		{
			ProgressTutorialStage(requiresTransition);		
		}
	}

	private void VisualsPressed()
	{
		if (_tutorialStageState == TutorialStageState.ALL_VISIBLE)
		{
			StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.TOUCH_SCREEN);
		}
	}

	private void ProgressTutorialStage(bool requiresTransition = true)
	{
		// The index moves on before any check. When it passes the last stage, the tutorial
		// finishes.
		++_tutorialStageIndex;
		
		if (_tutorialStageIndex < _tutorial.TutorialStages.Count)
		{
			ShowTutorialStage(_tutorialStageIndex);
		}
		else
		{	
			// Touch input stays off while the boost selection window is open. Otherwise it is
			// given back to the game.
			if (!UIWindow<BoostSelectionUI>.IsUIWindowOpen())
			{
				GameTouchManager.Instance.StartHandlingTouches();
			}
			else
			{
				GameTouchManager.Instance.StopHandlingTouches();
			}
			
			if (requiresTransition)
			{
				// Fades out every panel and the background before marking the tutorial complete
				// and closing.
				TransitionOutTutorialStage(true, true, delegate 
				{
					TutorialFinished();
				});
			}
			else
			{
				TutorialFinished();
			}
		}
	}

	private void TutorialFinished()
	{
		// Completion is recorded before the window closes, because OnWindowClose runs Cleanup,
		// which clears _tutorial.
		TutorialManager.Instance.SetTutorialComplete(_tutorial.Level, _tutorial.DataTrigger);

		// Commit boosts and bonuses	
		PlayerData.Instance.Bank.SoftCurrency.CommitTemporaryBonus();
		PlayerData.Instance.Bank.HardCurrency.CommitTemporaryBonus();
		BoostManager.Instance.CommitTutorialBoostsToSave();
		
		// Closing leads to OnWindowClose and Cleanup, which clears the stage view and touch
		// restrictions.
		UIWindow<TutorialView>.CloseUIWindow();
	}

	IEnumerator DelayAndTransitionInTutorialStage(float delay, int stageIndex, bool fadeTextPanel, bool fadeBackground )
	{
		// Touches stay blocked during the stage delay. They are enabled again by a stage view or
		// when the tutorial finishes.
		GameTouchManager.Instance.StopHandlingTouches();
		// The wait ignores Time.timeScale, so a stage still appears if the game is slowed or
		// paused.
		yield return StartCoroutine(DefferredCallbackManager.Instance.TimescaleIndependentWaitForSeconds(delay));
		
		TransitionInTutorialStage(stageIndex, fadeTextPanel, fadeBackground);
	}

	private void TransitionInTutorialStage(int stageIndex, bool fadeTextPanel, bool fadeBackground )
	{
		// If the stage view failed to start, SetupTutorialStage has already called
		// ProgressTutorialStage and moved the index on.
		SetupTutorialStage(stageIndex);
		// A stage that failed to initialise has already moved on to the next stage or the finish.
		if (_tutorialStageIndex != stageIndex)
		{
			return;
		}
		_TutorialTextPanel.gameObject.SetActive(fadeTextPanel);
		_ContentPanel.gameObject.SetActive(true);
		_bgGO.gameObject.SetActive(true);

		// Panels that are about to fade start at alpha 0. Panels shown without a fade start at 1.
		_TutorialTextPanel.alpha = fadeTextPanel ? 0.0f : 1.0f;
		_ContinueButtonPanel.alpha = 0.0f;
		_bg.alpha = fadeBackground ? 0.0f : 1.0f;
		_ContentPanel.alpha = 0.0f;
		
		_tutorialStageState = TutorialStageState.FADE_IN_BACKGROUND;

		if (fadeBackground)
		{
			TweenAlpha(_bg, 1.0f, delegate
			{
				BackgroundFadeInComplete(fadeTextPanel);
			});											
		}
		else
		{
			BackgroundFadeInComplete(fadeTextPanel);
		}
	}
	
	private void BackgroundFadeInComplete(bool fadeTextPanel)
	{
		_tutorialStageState = TutorialStageState.SHOW_POPUP_AND_GESTURING;

		// Content fades in alongside the text panel. Its completion needs no further step.
		TweenAlpha(_ContentPanel, 1.0f, delegate
		{
			
		});
		
		if (fadeTextPanel)
		{	
			TweenAlpha(_TutorialTextPanel, 1.0f, TextPanelFadeInComplete);	
			PlayOpenAnimation();
		}
		else
		{
			TextPanelFadeInComplete();
		}
	}
	
	private void TextPanelFadeInComplete()
	{
		// Only tap-to-continue stages show the continue button. Other stages wait for their
		// game-side trigger once ALL_VISIBLE is reached.
		if (_tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.TOUCH_SCREEN)
		{
			_tutorialStageState = TutorialStageState.SHOW_CONTINUE_BUTTON;			
			TweenAlpha(_ContinueButtonPanel, 1.0f, delegate
			{				
				TransitionInComplete();
			});						
		}
		else
		{
			TransitionInComplete();
		}
	}

	public void BoardTouch()
	{
		if (_tutorialStage != null)
		{
			if (_tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOARD_PIECE_SELECT)
			{
				// Makes sure the index still points at the stage held in _tutorialStage before the
				// stage is ended.
				if (_tutorial.TutorialStages[_tutorialStageIndex] == _tutorialStage)
				{
					StageEndTrigger(_tutorialStage.StageEndTrigger);
				}
			}
		}
	}

	private void TransitionInComplete()
	{
		_tutorialStageState = TutorialStageState.ALL_VISIBLE;
		// The stage view starts its interaction, such as enabling touches or tile limits, only
		// after everything has faded in.
		_stageView.Activate();
	}

	
	private void TransitionOutTutorialStage(bool fadeTextPanel, bool fadeBackground, System.Action transitionOutComplete)
	{
		_tutorialStageState = TutorialStageState.FADE_OUT_ALL;
		
		// tween out
		if (fadeBackground)
		{
			// The background tween has no completion step. Completion comes from the content panel
			// fade in FadeOutPanels, which uses the same duration.
			TweenAlpha(_bg, 0.0f, delegate {});
		}
		
		PlayCloseAnimation();
		
		FadeOutPanels(fadeTextPanel, transitionOutComplete);
	}
	
	private void TransitionToNextTutorialStage(int stageIndex)
	{
		TutorialStageData nextStage = _tutorial.TutorialStages[stageIndex];
		// The text panel fades only when the next stage has text to show. The background fades
		// only when the current stage asks to fade out into the next one.
		bool fadeTextPanel = !string.IsNullOrEmpty(nextStage.TextKey);
		bool fadeBG = false;
		if (_tutorialStage != null)
		{
			fadeBG = _tutorialStage.FadeOutToNextStage;
		}

		TransitionOutTutorialStage(fadeTextPanel, fadeBG, delegate
		{
			// The next stage waits for its own DelayBeforeShowing after the current one has faded
			// out.
			StartCoroutine(DelayAndTransitionInTutorialStage(nextStage.DelayBeforeShowing, stageIndex, fadeTextPanel, fadeBG));
		});
	}

	private void PlayOpenAnimation()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_TUTORIAL);
		_EllieRoot.animation.Play ("TutorialEllieOpen");
		_SpeechBubbleRoot.animation.Play ("TutorialSpeechBubbleOpen");
		_ContinueButton.animation.Play ("TutorialButtonOpen");
	}
	
	private void PlayCloseAnimation()
	{
		_EllieRoot.animation.Play ("TutorialEllieClose");
		_SpeechBubbleRoot.animation.Play ("TutorialSpeechBubbleClose");
		_ContinueButton.animation.Play ("TutorialButtonClose");
		
		// Resets any slowdown a stage may have applied, so the game runs at normal speed again
		// when the stage closes.
		Time.timeScale = 1.0f;
	}
	
	private void FadeOutPanels (bool fadeTextPanel, System.Action transitionOutComplete)
	{
		TweenAlpha(_ContinueButtonPanel, 0.0f, delegate {} );
		
		if (fadeTextPanel)
		{
			TweenAlpha(_TutorialTextPanel, 0.0f, delegate {});							
		}

		// The continue button and text tweens finish at the same moment as this one. This fade
		// alone marks the stage FINISHED and disposes of its view.
		TweenAlpha(_ContentPanel, 0.0f, delegate
		{
			_tutorialStageState = TutorialStageState.FINISHED;
			
			if (_stageView != null)
			{
				_stageView.Cleanup();
				_stageView = null;
			}
						
			transitionOutComplete();
		});
	}
	
	private void ShowTutorialStage(int stageIndex)
	{
		// The first stage, or a stage after a finished one, gets a full fade-in. A visible stage
		// is faded into the next. A call made during a fade starts nothing.
		if (_tutorialStageState == TutorialStageState.INIT || 
				_tutorialStageState == TutorialStageState.FINISHED)
		{
			TutorialStageData stageData = _tutorial.TutorialStages[stageIndex];
			StartCoroutine(DelayAndTransitionInTutorialStage(stageData.DelayBeforeShowing, stageIndex, true, true));	
		}
		else if (_tutorialStageState == TutorialStageState.ALL_VISIBLE)
		{
			TransitionToNextTutorialStage(stageIndex);
		}
	}

	public void SetupText(string locakey)
	{
		_TextLabel.locaKey = locakey;
		Vector3 bubbleScale = _SpeechBubble.transform.localScale;
		Vector3 continueLocal = _baseContinueButtonPosition;

		// Long text makes the bubble taller and moves the button down by half the extra height.
		// For example, 250 characters against 200 with heights 148 and 128 moves it down by 10.
		if (_TextLabel.text.Length > _SpeechBubbleExpanstionThreshold)
		{
			bubbleScale.y = _ExpandedSpeechBubbleHeight;
			continueLocal.y -= (_ExpandedSpeechBubbleHeight - _BaseSpeechBubbleHeight) / 2.0f; 
		}
		else
		{
			bubbleScale.y = _BaseSpeechBubbleHeight;
		}

		_SpeechBubble.transform.localScale = bubbleScale;
		_ContinueButton.transform.localPosition = continueLocal;
	}

	private void SetupTutorialStage(int stageIndex)
	{
		if (_stageView != null)
		{
			_stageView.Cleanup();
			_stageView = null;
		}

		// An index outside the stage list closes the window instead of showing a stage.
		if (stageIndex >= 0 && stageIndex < _tutorial.TutorialStages.Count)
		{
			_tutorialStage = _tutorial.TutorialStages[stageIndex];

			switch (_tutorialStage.StageType)
			{
				case TutorialStageData.TutorialStageType.POINT_AT_TILE:
					_stageView = new PointAtTileTutorialView(_tutorialStage);
					break;					
				case TutorialStageData.TutorialStageType.POINT_AT_INGAME_UI_ELEMENT:
					_stageView = new PointAtUIInGameTutorialView(_tutorialStage);
					break;					
				case TutorialStageData.TutorialStageType.MAKE_SWAP:
					_stageView = new SwapTutorialView(_tutorialStage);
					break;
				case TutorialStageData.TutorialStageType.POINT_AT_MAP_UI_ELEMENT:
					_stageView = new PointAtUIOnMapTutorialView(_tutorialStage);
					break;
            case TutorialStageData.TutorialStageType.POINT_AT_MOSHLING_TREEHOUSE_UI:
                _stageView = new PointAtUIMoshlingTreehouseTutorialView(_tutorialStage);
                break;
		    case TutorialStageData.TutorialStageType.POINT_AT_WORLD_MAP_ISLAND:
		        _stageView = new PointAtWorldMapIslandTutorialView(_tutorialStage);
		        break;
				case TutorialStageData.TutorialStageType.INGAME_BOOST_SELECT:
					_stageView = new InGameBoostTutorial(_tutorialStage);
					break;
				case TutorialStageData.TutorialStageType.USE_BOOST:
					_stageView = new UseBoostTutorial(_tutorialStage);
					break;
				default:
					// Stage types not listed above get a text-only view.
					_stageView = new TextTutorialView(_tutorialStage);
					break;
			}
			// A stage view that fails to start is skipped by moving to the next stage. The offsets
			// below are still copied from stage data.
			if (_stageView == null || _stageView.ErrorInitialising)
			{
				ProgressTutorialStage();
			}
			else
			{
				_stageView.SetupBG(_bg);
			}
			
			// These public offsets are overwritten from each stage's data.
			_AnchorOffset.Set(_tutorialStage.AnchorLandscapeOffsetX, _tutorialStage.AnchorLandscapeOffsetY);
			_HighlightOffset.Set(_tutorialStage.HighlightOffsetX, _tutorialStage.HighlightOffsetY);
			_HighlightPadding.Set(_tutorialStage.HighlightPaddingX, _tutorialStage.HighlightPaddingY);
		}
		else
		{
			UIWindow<TutorialView>.CloseUIWindow();
		}
	}

	private void CreateBG()
	{
		_bgGO = new GameObject("Background");
		_bgGO.transform.SetParentMaintainingTransform(transform);
		_bgGO.SetLayerRecursively(gameObject.layer);
		
		_bg = _bgGO.AddComponent<TutorialBG>();	
	}
	
	private void TweenAlpha(object owner, float target, System.Action callback)
	{			
		// The tween drives a float property named "alpha" on owner, so every owner passed in must
		// have one. Time scale is ignored, so fades still run while the game is paused.
		Go.to(owner, FADE_TIME, new GoTweenConfig().floatProp("alpha", target).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).onComplete(delegate(AbstractGoTween tween)
		{
			callback();			
		}));
	}

	public override bool ShouldUseBlur { get { return false; } }

    public override void OnWindowOpen() {
		base.OnWindowOpen();
    }

    public override void OnWindowClose() {
		Cleanup();
        UseTransition(false);
        base.OnWindowClose();
    }
    
	/// <summary>
	/// Undoes every setting the stages change. GameTouchManager and Match3Controller may be absent
	/// in a scene, so both are checked.
	/// </summary>
	private void Cleanup()
	{
		if (_stageView != null)
		{
			_stageView.Cleanup();
			_stageView = null;	
		}
		
		_tutorial = null;
		_tutorialStage = null;
		// Back to -1, so a later Setup starts again from stage 0.
		_tutorialStageIndex = -1;	

		if (Match3Controller.Instance != null)
		{
			Match3Controller.Instance.SetTileTouchRestrictions(null, null);	
		}
		
		// it has to be checked before running because it might not exist in the scene
		if (GameTouchManager.Instance != null)
		{
			GameTouchManager.Instance.AlwaysTakeTouches = false;
		}

		if (_gameView != null && _gameView.BoardView != null)
		{
			_gameView.BoardView.ShouldShowHint = true;
		}
	}

	public void CleanupSwapFinger()
	{
		if (_TutorialFinger != null)
		{
			Destroy(_TutorialFinger.gameObject);	
			_TutorialFinger = null;
		}

		_promptSet = false;
	}

	public void CleanupFocusCorners()
	{
		if (_FocusCorners != null)
		{
			_FocusCorners.gameObject.SetActive(false);
		}
	}

    public override bool IgnoresBackButton { get { return true; } }
}
