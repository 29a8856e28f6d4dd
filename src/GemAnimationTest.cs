/*
 * Shows one gem on its own so that its idle and action animations can be watched. The gem view is
 * rebuilt whenever the inspector type or color changes, or when the current view reports it is
 * ready to be destroyed. Touches on the screen trigger the action animation chosen in the
 * inspector.
 */
using UnityEngine;

using Match3;

public class GemAnimationTest : MonoBehaviour, GameSingleTouchableInterface {

    public GemType _gemType;
    public GemColor _gemColor = GemColor.COLOR_1;
    public GameObject _JellyParent;
    public Jelly.IdleAnimationType _idleAnimationType = Jelly.IdleAnimationType.STANDARD;
    public Jelly.ActionAnimationType _actionAnimationType = Jelly.ActionAnimationType.FALL_END;
    public float PlayBackSpeed = 0.5f;
    BoardClipping _boardClipping;

    public GameObject _FXTestObject;

    GemType _lastGemType = GemType.NONE;
    GemColor _lastGemColor = GemColor.NOT_APPLICABLE;

    GemView _gemView;

    GameObjectPoolContainer _gameObjectPoolContainer;



    /// <summary>
    /// Touch handling is set up here, before Start creates the gem, and this component registers
    /// itself as a single-touch target.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;
        _boardClipping = new BoardClipping();
        DependableSingleton<GameTouchManager>.Load(null);
        SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
        SingletonBehaviour<GameTouchManager>.Instance.AddSingleTouchTarget(this);
    }

    // Use this for initialization
    void Start() {
        _lastGemType = _gemType;
        _lastGemColor = _gemColor;

        CreateGem();
        // The FX test object is hidden while this component runs and shown again in OnDestroy.
        _FXTestObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (_FXTestObject != null)
        {
            _FXTestObject.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update() {
        // The gem view is advanced by hand each frame. Once it is ready to be destroyed, for
        // example after an explosion, a fresh gem replaces it so the animation can be replayed.
        if (_gemView != null)
        {
            _gemView.Update();
            if (_gemView.ReadyToDestroy)
            {
                CreateGem();
            }
        }

        // Editing the type or color in the inspector at runtime rebuilds the gem on the next
        // frame.
        if (_gemType != _lastGemType
            || _gemColor != _lastGemColor)
        {
            _lastGemType = _gemType;
            _lastGemColor = _gemColor;
            CreateGem();
        }
    }

    void CreateGem()
    {
        // The previous view is disposed first, so at most one gem view exists at a time.
        if (_gemView != null)
        {
            _gemView.Dispose();
            _gemView = null;
        }

        GemInfo gemInfo = new GemInfo(_gemType, _gemColor);
        _gemView = new GemView(null, gemInfo, Vector2.zero, _JellyParent,
        _boardClipping.ClippingMask, 0f, _gameObjectPoolContainer);
        _gemView.SetNoClipVariant();
        _gemView.SetPlaybackSpeed(PlayBackSpeed);
    }

    #region GameSingleTouchableInterface

    /// <summary>
    /// Only the two touch animations react to the start of a touch, by pressing the gem down. Every
    /// touch is answered with true.
    /// </summary>
    public bool HandleSingleTouchBegan(GameTouch touch)
    {
        switch(_actionAnimationType)
        {
            case Jelly.ActionAnimationType.TOUCH_DOWN:
            case Jelly.ActionAnimationType.TOUCH_UP:
                _gemView.TouchDown(true);
                break;
        }
        return true;
    }

    public void HandleSingleTouchMoved(GameTouch touch)
    {
    }

    public void HandleSingleTouchEnded(GameTouch touch)
    {
        // Touch-down and touch-up both press when the touch begins and release here; every other
        // type plays its one-shot animation on release.
        switch (_actionAnimationType)
        {
            case Jelly.ActionAnimationType.EXPLODE:
                _gemView.Explode(null);
                break;
            case Jelly.ActionAnimationType.TOUCH_DOWN:
            case Jelly.ActionAnimationType.TOUCH_UP:
                _gemView.TouchDown(false);
                break;
            case Jelly.ActionAnimationType.FALL_END:
                _gemView.Bounce();
                break;

            case Jelly.ActionAnimationType.CLEAR_LINE:
                _gemView.ClearLine();
                break;

            case Jelly.ActionAnimationType.SWAP_DOWN:
                _gemView.Swap(CommonTypes.Direction.DOWN);
                break;

            case Jelly.ActionAnimationType.SWAP_UP:
                _gemView.Swap(CommonTypes.Direction.UP);
                break;

            case Jelly.ActionAnimationType.SWAP_LEFT:
                _gemView.Swap(CommonTypes.Direction.LEFT);
                break;

            case Jelly.ActionAnimationType.SWAP_RIGHT:
                _gemView.Swap(CommonTypes.Direction.RIGHT);
                break;
        }
    }

    public void HandleSingleTouchCanceled(GameTouch touch)
    {
    }

    public int touchPriority
    {
        get { return 0; }
    }

    #endregion
}
