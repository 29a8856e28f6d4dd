/*
 * Drives the on-screen side of a match-3 level: board offsets, HUD and board entry animations,
 * background scaling and zoom, and camera and visibility state. Awake hides everything and parks
 * the HUD offset from its authored position. Show, which must run before Hide, ShowGameBoard or
 * SetupNoneVolcanoIntroStartPositions, wires the event system, enables the cameras and subscribes
 * to top-row changes from the GameView. SetTopVisibleRow converts a row index to a vertical
 * offset, and UpdateViewPositions applies it either instantly or by tween, then raises
 * BoardTopRowChangeComplete. Tweens started here are kept in _runningTweens so ResetForRetry can
 * destroy them and restore starting positions.
 */
using System;
using System.Collections.Generic;
using Match3;
using UnityEngine;
using DigitalOpus.MB.Core;

// Acts as the "Controller" for Visual Representation of a Match 3 game. Handles all Input directed at the game (swipes and hammers)
// Sets up the gameView with a HUD, camera etc. The game controller uses the data from this to create the game board view.
//
[DependencyAttribute(typeof(GameTouchManager))]
[ScenePrefab]
public class GameVisuals : DependableSingleton<GameVisuals>
{
	public const float DISPLAYABLE_TEXTURE_WIDTH = 1024.0f;
	public const float DISPLAYABLE_TEXTURE_HEIGHT = 768.0f;
	private const float HUD_APPEAR_TIME = 0.5f;
	/// <summary>
	/// Zero, so ShowGameBoard's slide starts immediately.
	/// </summary>
	private const float HUD_DELAY_TIME = 0.0f;

	public Camera _InFrontCamera;
	public Camera _BehindCamera;
	public GameHUDUI _GameHUD;
	/// <summary>
	/// Extra enlargement applied after fitting the background texture to the visible area; 1.1
	/// makes it 10% larger.
	/// </summary>
	public float _BackgroundScaleFactor = 1.1f;

	[SerializeField]
	private UITexture _GameBG;
	[SerializeField]
	private GameObject _GameBGPositioner;

	private GameView _gameView;

	private Vector2 _orientationOffset = Vector2.zero;
	private float _visibleRowYOffset = 0;

	/// <summary>
	/// The HUD's authored local position; the HUD waits at this plus the initial offset until
	/// ShowHUD tweens it back.
	/// </summary>
	private Vector3 _hudDestination = Vector3.zero;
	private List<GoTween> _runningTweens = new List<GoTween>();

	public event Action BoardTopRowChangeComplete = delegate{};

	/// <summary>
	/// Set only by HandleOrientationChangeCallback; Update consumes it once and clears it.
	/// </summary>
	private bool _positionDirty;
	private bool _updateRowAnimated;

	private GoTween _rowMoveTween;
	private VolcanoIntro _volcanoIntro;

	private Texture _LoadedTexture;
	private Vector3 _originalBGPositionerLocalPosition = Vector3.zero;
	public int VisibleRowIndex { get; private set; }

	public BoardEventSystem BoardEventSystem { get; private set; }

	private Vector3 _startingBackgroundPosition;

	protected override void OnDestroy()
	{
		// Dropping all subscribers releases the Awake lambda, which captures this instance.
		BoardTopRowChangeComplete = null;
		base.OnDestroy();
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Null marks that Show must build a new BoardEventSystem on its first call.
		BoardEventSystem = null;
		DependableSingleton<GameTouchManager>.Load(null);

		if(_GameBGPositioner != null)
		{
			_startingBackgroundPosition = _GameBGPositioner.transform.localPosition;
		}

		// Captured before the offset below is added, so it stays the on-screen target.
		_hudDestination = _GameHUD.transform.localPosition;
		_GameHUD.transform.localPosition += Defines.GAMEHUD_INTIAL_OFFSET;

		// HUD needs to be active so start functions get called on its positioner.
		_GameHUD.gameObject.SetActive( true );

		// Make sure both cameras are off
		_InFrontCamera.enabled = false;
		_BehindCamera.enabled = false;

		// Turn board visuals off until game is loaded.
		gameObject.SetActive( false );

		// Every completed row change, instant or animated, reaches the tutorial through this
		// handler, which needs _gameView to be set by Show.
		BoardTopRowChangeComplete += () =>
		{
			_gameView.NotifyTutorialOfRowChange();
		};

		// cached initial position.
		if(_GameBGPositioner != null) {
			// Same transform as _startingBackgroundPosition; this copy is what ResetForRetry
			// restores.
			_originalBGPositionerLocalPosition = _GameBGPositioner.transform.localPosition;
		}

		Ready();
	}

	public void ResetForRetry()
	{
		_GameHUD.ResetForRetry();
		// reset position of the hud
		_GameHUD.transform.localPosition = _hudDestination;
		// Returns the HUD to its off-screen start so ShowHUD can animate it in again.
		_GameHUD.transform.localPosition += Defines.GAMEHUD_INTIAL_OFFSET;
		_orientationOffset = Vector2.zero;
		_visibleRowYOffset = 0;
		_positionDirty = false;
		_updateRowAnimated = false;

		if(_GameBGPositioner != null) 
		{
			_GameBGPositioner.transform.localPosition = _originalBGPositionerLocalPosition;
		}
			

		if (_rowMoveTween != null) {
			_rowMoveTween.destroy();
		}

		// Null entries are skipped; the list is cleared afterwards so finished or destroyed tweens
		// are not kept.
		foreach( var item in _runningTweens) {
			if (item != null) {
				item.destroy();
			}
		}
		_runningTweens.Clear();

		if (_volcanoIntro != null) {
			_volcanoIntro.ResetForRetry();
		}
	}

	protected void Start()
	{
		_volcanoIntro = GetComponentInChildren<VolcanoIntro>();
	}

	// Update is called once per frame
	private void Update ()
	{
		// Recomputed every frame so BoardOffset follows orientation changes without any event.
		UpdateOrientationOffset();

		if( _positionDirty )
		{
			_positionDirty = false;
			UpdateViewPositions();
		}
	}


	public void SetupVolcanoIntroStartPositions()
	{
	}

	public void SetupNoneVolcanoIntroStartPositions()
	{
		// Move hud to it's destination
		_GameHUD.transform.localPosition = _hudDestination;

		((AnimatedBoardView)_gameView.BoardView).xOffset = 0f;
	}

	public void ShowHUD( Action finishAction )
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.UI_WHOOSH_IN );
		// Linear slide of the HUD to its authored position over 0.5 seconds; on completion the
		// tween removes itself from the tracking list, then runs finishAction if one was given.
		var tween = Go.to( _GameHUD.transform, HUD_APPEAR_TIME, new GoTweenConfig().localPosition( _hudDestination ).setEaseType(GoEaseType.Linear).onComplete(delegate(AbstractGoTween obj)
		{
			if( obj is GoTween == true )
			{
				if( _runningTweens.Contains(obj as GoTween) )
				{
					_runningTweens.Remove(obj as GoTween);
				}
			}

			if( finishAction != null )
			{
				finishAction();
			}
		}));

		_runningTweens.Add(tween);
	}

	public void ShowGameBoard( Action finishAction )
	{
		var item = ((AnimatedBoardView)_gameView.BoardView);
		// Scrolling is started before the tween and stopped in its completion handler, bracketing
		// the slide of xOffset to 0.
		item.StartBoardScroll();

		if( finishAction == null )
		{
			// A no-op replaces null so the completion handler can call it without a check.
			finishAction = () =>
			{
			};
		}


		var tween = Go.to(item, 0.5f, new GoTweenConfig().floatProp("xOffset", 0).setDelay(HUD_DELAY_TIME).setEaseType(GoEaseType.Linear).onComplete(delegate(AbstractGoTween obj)
		{
			if( obj is GoTween == true )
			{
				if( _runningTweens.Contains(obj as GoTween) )
				{
					_runningTweens.Remove(obj as GoTween);
				}
			}

			((AnimatedBoardView)_gameView.BoardView).StopBoardScroll();
			finishAction();
		}));

		_runningTweens.Add(tween);
	}

	public void ShakeScreen() 
	{
		var anim = _GameBG.GetComponent<Animation>();
		anim.Play("BGShake");
	}

	public VolcanoIntro VolcanoIntro
	{
		get
		{
			return _volcanoIntro;
		}
	}

	public Vector2 BoardOffset
	{
		get
		{
			return _orientationOffset;
		}
	}

	/// <summary>
	/// Updates the orientation offset.
	/// </summary>
	private void UpdateOrientationOffset()
	{
		bool isLandscape = false;
		if(Application.isEditor)
		{
			// In the editor the flag is true when the game view is taller than wide; on device it
			// is true for either portrait orientation.
			isLandscape = Screen.height > Screen.width;
		} else
		{
			isLandscape = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		}
		
		if( isLandscape )
		{
			_orientationOffset.x = 0f;
			_orientationOffset.y = 0f;
		} else
		{
			// When the flag is false the board is shifted by (142, 6); otherwise it gets no
			// offset.
			_orientationOffset.x = 142f;
			_orientationOffset.y = 6f;
		}
	}

	public void Setup(LevelDescription levelDescription)
	{
		_GameBG.enabled = true;
		_GameHUD.gameObject.SetActive(true);

		_GameHUD.Setup(levelDescription);
	}

	/// <summary>
	/// Shows the game view display.
	/// </summary>
	/// <param name="gameView">Game view.</param>
	public void Show( GameView gameView, ModelInterface modelInterface )
	{
		// The first Show builds the event system and registers the board view and HUD; later calls
		// rebind it to the new model and re-register only the HUD, which Hide unregisters.
		if(BoardEventSystem == null)
		{
			BoardEventSystem = new BoardEventSystem(modelInterface);
			BoardEventSystem.Register(gameView.BoardView);
			BoardEventSystem.Register(_GameHUD);
		} else
		{
			 BoardEventSystem.ResetForModelInterface(modelInterface);
			 BoardEventSystem.Register(_GameHUD);
		}

		_gameView = gameView;

		// Higher depth renders later, so the front camera draws over the behind camera.
		_InFrontCamera.depth = 3f;
		_BehindCamera.depth = 1f;
		_InFrontCamera.enabled = true;
		_BehindCamera.enabled = true;

		gameObject.SetActive( true );

		UpdateOrientationOffset();

		_gameView.BoardTopRowChanged += GameViewOnBoardTopRowChanged;
		// Snaps to row 0 without animation, which also fires BoardTopRowChangeComplete once.
		SetTopVisibleRow(0, false);	
	}

	public void Hide( )
	{
		// Mirrors the subscription in Show, so repeated Show and Hide pairs do not stack handlers.
		_gameView.BoardTopRowChanged -= GameViewOnBoardTopRowChanged;

		if( gameObject != null )
		{
			gameObject.SetActive(false);
		}
		_GameHUD.Reset();

		BoardEventSystem.Unregister(_GameHUD);
	}

	private void HandleOrientationChangeCallback()
	{
		_positionDirty = true;
	}
	
	private void UpdateViewPositions()
	{
		if (_updateRowAnimated) {
			// When both the target and current offsets are 0 there is nothing to animate, so
			// completion fires at once.
			if (_visibleRowYOffset!=0 || _gameView.BoardView.yOffset!=0) {
				GoTweenConfig rowMoveConfig = new GoTweenConfig()
					.floatProp( "yOffset", _visibleRowYOffset )
						.setEaseType( GoEaseType.SineIn )
						.onStart((x) => {
							_gameView.BoardView.StartBoardScroll();
						})
						.onComplete( (x) => {
							if (_rowMoveTween != null && _rowMoveTween.isValid()) {
								_rowMoveTween.destroy();
								_rowMoveTween = null;
							}
							BoardTopRowChangeComplete();
							_gameView.BoardView.StopBoardScroll();
						} )
							;
				// the animation time grows with the distance the board has to move
				float distance = Mathf.Abs(_visibleRowYOffset - _gameView.BoardView.yOffset);
				// Four rows per second; a move from 0 to 8 takes 2 seconds.
				float duration = distance / 4f;
				
				_rowMoveTween = Go.to( _gameView.BoardView, duration, rowMoveConfig );
			} else {
				BoardTopRowChangeComplete();
				_gameView.BoardView.StopBoardScroll();
			}
		} else {
			_gameView.BoardView.yOffset = _visibleRowYOffset;
			BoardTopRowChangeComplete();
		}
		
		// Runs on every path, so the board view redraws even when the offset was set directly.
		_gameView.BoardView.SetViewDirty();
	}
	
	private void SetTopVisibleRow( int rowIndex, bool animated = false )
	{
		VisibleRowIndex = rowIndex;
		_updateRowAnimated = animated;

		// A row change mid-animation cancels the old tween so two tweens never drive yOffset
		// together.
		if (_rowMoveTween != null && _rowMoveTween.isValid()) {
			_rowMoveTween.destroy();
			_rowMoveTween = null;
		}

		const int rowsFromBottom = 4;
		float boardBottomHeight = _gameView.BoardView.Height - rowsFromBottom;
		int bottomRow = rowIndex - (int)boardBottomHeight;
		// Offset is the row index minus the truncated (Height - 4), plus 4; with Height 9 and row
		// 12, bottomRow is 7 and the offset 11, and row 0 gives -1.
		_visibleRowYOffset = (float)bottomRow + rowsFromBottom;
		UpdateViewPositions();
	}

	private void GameViewOnBoardTopRowChanged(int rowIndex, bool animateRowChange)
	{
		SetTopVisibleRow(rowIndex, animateRowChange);
	}

	public void LoadBackgroundTexture(string textureName)
	{
		if(_GameBG == null)
		{
			return;
		}

		// The asset key is the bundle name and texture name joined by a colon.
		_LoadedTexture = AssetBundleManager.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "GameBackgroundsUI", textureName));
		// Runs before the texture is assigned; the scale is computed from the newly loaded texture
		// held in _LoadedTexture.
		ResetBackground();
		_GameBG.mainTexture = _LoadedTexture;
	}

    public void ResetBackground()
	{
		_GameBG.transform.localScale = UIUtilities.GetAdjustedScaleForVisibleArea(_LoadedTexture, Match3.Defines.VisibleWidthOfLoadingTexture, Match3.Defines.VisibleHeightOfLoadingTexture);
		_GameBG.transform.localScale *= _BackgroundScaleFactor; 
		if(_GameBGPositioner != null)
		{
			_GameBGPositioner.transform.localPosition = _startingBackgroundPosition;
		}
		
    }

	public void ZoomVolcanoBackground()
	{
		// The scale factor is y / (0.8 * y), so 1.25 whatever the current scale; for a y scale of
		// 2, x and y grow by 1.25 and z stays the same.
		var offset = _GameBG.transform.localScale.y * 0.2f;
		var scale = _GameBG.transform.localScale.y / (_GameBG.transform.localScale.y - offset);
		Vector3 amount = new Vector3(scale, scale, 1);
		float xDest = -200;
		Vector3 dest = new Vector3(xDest, offset, 0);
		
		Vector3 to = Vector3.Scale(_GameBG.transform.localScale, amount);
		
		var tween = Go.to(_GameBG.transform, 2, new GoTweenConfig().vector3Prop("localScale", to).setEaseType( GoEaseType.QuadInOut ));
		_runningTweens.Add(tween);

		if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			// In landscape the positioner also moves by half of dest, for example (-100, 0.2, 0)
			// when the y scale is 2, tweened alongside the zoom over 2 seconds.
			Vector3 pos = _GameBGPositioner.transform.localPosition + (dest / 2.0f);
			var tween2 = Go.to(_GameBGPositioner.transform, 2, new GoTweenConfig().vector3Prop("localPosition", pos).setEaseType( GoEaseType.QuadInOut ));
			_runningTweens.Add(tween2);
		}
	}

	public void BoardViewFrameVisuallyBegan() {}
	public void BoardViewFrameStarted() {}
}
