/*
 * Draws a single board tile as up to three stacked sprite planes (underlay, main and overlay),
 * plus optional portal markers and pooled particle effects, all under one root GameObject.
 * SetTileType is the main entry point: it compares the old and new tile flags to play a transition
 * effect, creates or destroys the overlay and underlay planes on demand, and then redraws them
 * through UpdateVisualForType. Path and conveyor-belt tiles also store their shape and
 * orientation, so RefreshVisual and UpdateVisualForType can apply them again later. Particle
 * effects are kept in _tileFXs, one per effect type; Update returns finished effects to their
 * pools and Dispose returns the rest before it destroys the root object.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using CommonTypes;

namespace Match3 {
public class TileView {
    /// <summary>
    /// None is not handled by any rotation or offset switch below, so a tile given None keeps
    /// whatever rotation or particle offset it already had.
    /// </summary>
    public enum Orientation { Up, Right, Down, Left, None }
    public enum CornerType { TopLeft, TopRight, BottomLeft, BottomRight, None }
    public enum PathType { Straight=0, Corner=1 }

    /// <summary>
    /// These values are bit flags, so a belt piece can combine them (for example Corner with End),
    /// and the code tests them with bitwise AND.
    /// </summary>
    [Flags]
    public enum ConveyorBeltType { Straight=1, Corner=2, End=4, Start=8 }

    public enum TileFXType
    {
        CLEARABLE_EXPLODE,
        ICE_EXPLODE,
        GLUMP_DOOR_REBUILD,
        RIVER
    }

    public enum TileTransitionType
    {
        CLEARABLE2_EXPLODE,
        CLEARABLE1_EXPLODE,
        ICE_EXPLODE,
        GLUMP_DOOR_REBUILD
    }

    /// <summary>
    /// The overlay sits at a lower z than gems, and gems sit lower than the underlay. This gives a
    /// fixed stacking order for the layers of every tile.
    /// </summary>
    public const float TILE_UNDERLAY_Z_DEPTH = 0.0f;
    public const float GEM_Z_DEPTH = -0.1f;
    public const float TILE_OVERLAY_Z_DEPTH = -0.2f;
    /// <summary>
    /// Both portal depths are zero, so negating them when placing the portal sprites still gives a
    /// local z of 0.
    /// </summary>
    public const float TILE_PORTAL_ENTRANCE_Z_DEPTH = -0.0f;
    public const float TILE_PORTAL_EXIT_Z_DEPTH = -0.0f;

    public GameObject _GameObject;

    private GameObject _mainSpriteGO;
    private GameObject _underlaySpriteGO;
    private GameObject _overlaySpriteGO;
    private GameObject _portalEntranceSpriteGO;
    private GameObject _portalExitSpriteGO;

    private GameObject _parentGO;

    private SpriteSheetPlane _underlayPlane;
    private SpriteSheetPlane _tilePlane;
    private SpriteSheetPlane _overlayPlane;

    private SpriteSheetPlane _portalEntrancePlane;
    private SpriteSheetPlane _portalExitPlane;

    private RenderTexture _clippingMask;

    protected TileType _tileType = TileType.INVALID;

    /// <summary>
    /// It starts as an empty lambda, so SetTileType can invoke it without a null check; assigning
    /// it replaces that default.
    /// </summary>
    public System.Action OnTileUnlocked = () => { }; // add if more are required

    private readonly ObjectPool _blockJellyClearPool;
    private readonly ObjectPool _iceExplodePool;
    private readonly ObjectPool _glumpDoorRebuildPool;
    private readonly ObjectPool _verticalRiverPool;
    private readonly ObjectPool _riverPool;

    /// <summary>
    /// Holds at most one live particle system per effect type. PlayTileTransition and
    /// SetAsConveyorBelt reuse an entry when one exists, and Update, RemoveConveyorParticles and
    /// ClearAllTileFX hand entries back to the pool they came from.
    /// </summary>
    private Dictionary<TileFXType, ParticleSystem> _tileFXs = new Dictionary<TileFXType, ParticleSystem>();

    private readonly BoardView _boardView;

    /// <summary>
    /// These stored path and belt settings are what RefreshVisual and UpdateVisualForType pass back
    /// into SetAsPath and SetAsConveyorBelt after a redraw.
    /// </summary>
    private PathType _pathType;
    private ConveyorBeltType _conveyorBeltType;

    private Orientation _orientation;
    private Orientation _orientationFrom;
    private Orientation _orientationTo;
    /// <summary>
    /// Frames indexed by the rebuild state in VisualiseTileRebuild: state 0 maps to the first entry
    /// and state 3 to the last.
    /// </summary>
    private
	readonly string[] _animationFrames = {"glumpSpawner", "glumpSpawnerBurnt3", "glumpSpawnerBurnt2", "glumpSpawnerBurnt1"};

    /// <summary>
    /// Gets the world position of the game piece.
    /// </summary>
    /// <value>The position.</value>
    public Vector2 Position
    {
        get
        {
            return GetPosition();
        }
    }
    /// <summary>
    /// Converts the root's world position, not the local position returned by Position, into board
    /// coordinates through the board view.
    /// </summary>
    public Vector2Int ModelPosition
    {
        get
        {
            return _boardView.GetModelPositionFromWorldPosition(_GameObject.transform.position);
        }
    }

    public bool IsWithinVisibleBounds
    {
        get
        {
            return _boardView.IsWithinVisibleBounds(ModelPosition);
        }
    }

    public TileType TileType
    {
        get { return _tileType; }
        private set { _tileType = value; }
    }

    public bool IsPortalEntrance { get; private set; }
    public bool IsPortalExit { get; private set; }

    /// <summary>
    /// The pools are looked up first and the root object is parented before SetTileType runs.
    /// Because _tileType starts as INVALID, the call to SetTileType does the full visual setup
    /// unless the tile is created as INVALID.
    /// </summary>
    public TileView(BoardView boardView, GameObject parent, RenderTexture clippingMask, TileType tileType)
    {
        _blockJellyClearPool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(BoardViewSetup.Instance._FXMasterPrefab._BlockJellyClear);
        _iceExplodePool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(BoardViewSetup.Instance._FXMasterPrefab._IceExplode);
        _glumpDoorRebuildPool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(BoardViewSetup.Instance._FXMasterPrefab._GlumpDoorRebuild);
        _riverPool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(BoardViewSetup.Instance._FXMasterPrefab._ConveyorBeltParticles);
        _clippingMask = clippingMask;
        _GameObject = new GameObject("TileView");

        AddToParent(parent);

        _boardView = boardView;

        VisibleOnBoard = true;

        SetTileType(tileType);
    }

    /// <summary>
    /// Runs only while the tile is shown. A hidden tile keeps its finished effects until it is
    /// enabled again or disposed.
    /// </summary>
    public void Update()
    {
        if (!VisibleOnBoard)
            return;

        List<TileFXType> keysToRemove = null;

        // Finished keys go into a separate list because the dictionary cannot be changed while it
        // is being enumerated. An effect counts as finished when its object is still active but
        // its particle system has stopped playing.
        foreach (var fx in _tileFXs)
        {
            ParticleSystem ps = fx.Value;

            if (ps.gameObject.activeSelf && !ps.isPlaying)
            {
                if (keysToRemove == null)
                    keysToRemove = new List<TileFXType>();

                keysToRemove.Add(fx.Key);
            }
        }

        if (keysToRemove != null)
        {
            foreach (TileFXType key in keysToRemove)
            {
                var particles = _tileFXs[key];
                var poolForType = GetObjectPoolForType(key);
                poolForType.ReturnToPool(particles);
                _tileFXs.Remove(key);
            }

            keysToRemove.Clear();
            keysToRemove = null;
        }
    }

    /// <summary>
    /// Updates only the main, underlay and overlay planes. Portal planes use the no-clip material
    /// with no mask, and any plane created later picks up the new mask from the stored field.
    /// </summary>
    public void SetClippingMask(RenderTexture clippingMask)
    {
        _clippingMask = clippingMask;

        if (_tilePlane)
            _tilePlane.SetClippingMask(_clippingMask);

        if (_overlayPlane)
            _overlayPlane.SetClippingMask(_clippingMask);

        if (_underlayPlane)
            _underlayPlane.SetClippingMask(_clippingMask);
    }

    public void AddToParent(GameObject parent)
    {
        _parentGO = parent;
        // SetParentMaintainingTransform is used so the root keeps its current transform when it is
        // attached to the board parent.
        _GameObject.transform.SetParentMaintainingTransform(_parentGO.transform);
    }

    /// <summary>
    /// Returns local x and y relative to the parent, or zero once the root has been destroyed or
    /// was never created.
    /// </summary>
    public Vector2 GetPosition()
    {
        if (_GameObject != null)
        {
            return new Vector2(_GameObject.transform.localPosition.x,
            _GameObject.transform.localPosition.y);
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Only the first matching branch runs. For example, going from two lives to one life plays the
    /// CLEARABLE2 effect, and going from one life to NORMAL plays the CLEARABLE1 effect. Any other
    /// change of flags plays nothing.
    /// </summary>
    protected void VisualiseTileTypeChange(TileType oldType, TileType newType)
    {
        if ((TileType.CLEARABLE_WITH_TWO_LIVES & oldType) != 0 && (TileType.CLEARABLE_WITH_ONE_LIFE & newType) != 0)
        {
            PlayTileTransition(TileTransitionType.CLEARABLE2_EXPLODE);
        }
        else if ((TileType.CLEARABLE_WITH_ONE_LIFE & oldType) != 0 && (TileType.NORMAL & newType) != 0)
        {
            PlayTileTransition(TileTransitionType.CLEARABLE1_EXPLODE);
        }
        else if ((TileType.FROZEN & oldType) != 0 && (TileType.NORMAL & newType) != 0)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BOSS_ICE);
            PlayTileTransition(TileTransitionType.ICE_EXPLODE);
        }
    }

    public void SetTileType(TileType tileType)
    {
        // don't do this if you're equal!
        if (TileType == tileType)
            return;

        // No transition effects or sounds are played while the scene named "Editor" is loaded.
        if (Application.loadedLevelName != "Editor")
            VisualiseTileTypeChange(TileType, tileType);

        // This must be computed before TileType is overwritten, because it needs the old type. It
        // is true only when the tile goes from trapped to untrapped.
        bool wasTrapped = TileUtil.IsTrapped(TileType) && !TileUtil.IsTrapped(tileType);

        TileType = tileType;

        string spriteNameOverlay = TileUtil.GetOverlayForTileType(TileType);

        bool requiresOverlay = spriteNameOverlay != string.Empty;

        RequiresOverlay(requiresOverlay);

        string spriteNameUnderlay = TileUtil.GetUnderlayForTileType(TileType);

        // Path tiles always get an underlay, even when no underlay sprite name is defined for
        // them, because SetAsPath draws the path on that plane.
        bool requiresUnderlay = spriteNameUnderlay != string.Empty || (TileType & TileType.PATH) != 0;

        RequiresUnderlay(requiresUnderlay);

        UpdateVisualForType(tileType);

        if (wasTrapped)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UNCHAIN_GUMMY);

            OnTileUnlocked();
        }
    }

    /// <summary>
    /// Redraws using the stored type. Unlike UpdateVisualForType, it reuses the sprite already on
    /// the underlay instead of looking the name up again, so the underlay is only redrawn if it
    /// already exists.
    /// </summary>
    public void RefreshVisual()
    {
        DisableRendering();

        string spriteNameOverlay = TileUtil.GetOverlayForTileType(_tileType);

        if (spriteNameOverlay != string.Empty)
        {
            SetSpriteOverlay(spriteNameOverlay);
        }

        if (_underlayPlane != null)
        {
            SetSpriteUnderlay(_underlayPlane.CurrentSpriteName);
        }

        // The path check comes first, so a tile carrying both the PATH and CONVEYOR_BELT flags is
        // drawn as a path.
        if ((_tileType & TileType.PATH) != 0)
        {
            SetAsPath(_pathType, _orientation);
        }
        else if ((_tileType & TileType.CONVEYOR_BELT) != 0)
        {
            SetAsConveyorBelt(_conveyorBeltType, _orientationFrom, _orientationTo);
        }
    }

    /// <summary>
    /// Rendering is switched off on every plane first, then only the planes whose sprites are set
    /// below are updated. Path and belt shapes come from the stored fields, not from the arguments.
    /// </summary>
    public void UpdateVisualForType(TileType type)
    {
        DisableRendering();

        string spriteNameOverlay = TileUtil.GetOverlayForTileType(type);

        string spriteNameUnderlay = TileUtil.GetUnderlayForTileType(type);

        if (spriteNameOverlay != string.Empty)
        {
            SetSpriteOverlay(spriteNameOverlay);
        }

        if (spriteNameUnderlay != string.Empty)
        {
            SetSpriteUnderlay(spriteNameUnderlay);
        }

        if ((type & TileType.PATH) != 0)
        {
            SetAsPath(_pathType, _orientation);
        }
        else if ((type & TileType.CONVEYOR_BELT) != 0)
        {
            SetAsConveyorBelt(_conveyorBeltType, _orientationFrom, _orientationTo);
        }
    }

    public void DisableRendering()
    {
        if (_tilePlane != null)
            _tilePlane.DisableRenderer();

        if (_underlayPlane != null)
            _underlayPlane.DisableRenderer();

        if (_overlayPlane != null)
            _overlayPlane.DisableRenderer();
    }

    public void EnableRendering()
    {
        if (_tilePlane != null)
            _tilePlane.EnableRenderer();

        if (_underlayPlane != null)
            _underlayPlane.EnableRenderer();

        if (_overlayPlane != null)
            _overlayPlane.EnableRenderer();
    }

    public void SetPosition(Vector2 position)
    {
        if (_GameObject != null)
        {
            _GameObject.transform.localPosition = new Vector3(position.x, position.y, 0);
        }
    }

    /// <summary>
    /// Each call after the first does nothing until ClearPortalEntrance resets the flag, so at most
    /// one entrance sprite exists at a time.
    /// </summary>
    public void SetPortalEntrance(int portalIndex)
    {
        if (IsPortalEntrance)
            return;

        IsPortalEntrance = true;

        _portalEntranceSpriteGO = (GameObject)UnityEngine.Object.Instantiate(BoardViewSetup.Instance._SpriteSheetPlane);
        _portalEntranceSpriteGO.name = "Portal Sprite";
        _portalEntranceSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
        _portalEntranceSpriteGO.transform.localPosition = new Vector3(_portalEntranceSpriteGO.transform.localPosition.x,_portalEntranceSpriteGO.transform.localPosition.y, -TILE_PORTAL_ENTRANCE_Z_DEPTH);
        _portalEntranceSpriteGO.transform.localScale = new Vector3(Defines.TileWidth, Defines.TileHeight, 1);
        _portalEntrancePlane = _portalEntranceSpriteGO.GetComponent<SpriteSheetPlane>();
        // No clipping mask and the no-clip material are passed, so the portal sprite is not cut
        // off by the board mask.
        _portalEntrancePlane.Setup(BoardViewSetup.Instance._BoardAtlas, null, BoardViewSetup.Instance.SharedSpriteSheetPlaneNoClipMaterial);
        _portalEntrancePlane.SetSprite(TileUtil.GetEntrancePortalSpriteNameForIndex(portalIndex));
        _portalEntranceSpriteGO.SetLayerRecursively(Defines.TilesLayer);
        // Moves the sprite down by 0.39 tile heights from the tile's centre.
        _portalEntranceSpriteGO.transform.localPosition -= new Vector3(0, Defines.TileHeight * 0.39f, 0);
    }

    public void SetPortalExit(int portalIndex)
    {
        if (IsPortalExit)
            return;

        IsPortalExit = true;

        _portalExitSpriteGO = (GameObject)UnityEngine.Object.Instantiate(BoardViewSetup.Instance._SpriteSheetPlane);
        _portalExitSpriteGO.name = "Portal Sprite";
        _portalExitSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
        _portalExitSpriteGO.transform.localPosition = new Vector3(_portalExitSpriteGO.transform.localPosition.x, _portalExitSpriteGO.transform.localPosition.y, -TILE_PORTAL_EXIT_Z_DEPTH);
        _portalExitSpriteGO.transform.localScale = new Vector3(Defines.TileWidth, Defines.TileHeight, 1);
        _portalExitPlane = _portalExitSpriteGO.GetComponent<SpriteSheetPlane>();
        _portalExitPlane.Setup(BoardViewSetup.Instance._BoardAtlas, null, BoardViewSetup.Instance.SharedSpriteSheetPlaneNoClipMaterial);
        _portalExitPlane.SetSprite(TileUtil.GetExitPortalSpriteNameForIndex(portalIndex));
        _portalExitSpriteGO.SetLayerRecursively(Defines.TilesLayer);
        // Subtracting a negative offset moves the exit sprite up by 0.7 tile heights.
        _portalExitSpriteGO.transform.localPosition -= new Vector3(0, -Defines.TileHeight * 0.7f, 0);
    }

    /// <summary>
    /// Portals and effects are handed back or destroyed first, while the root object still exists.
    /// The pooled particle systems were reparented under this root or its underlay.
    /// </summary>
    public void Dispose()
    {
        ClearPortalEntrance();
        ClearPortalExit();

        ClearAllTileFX();

        UnityEngine.Object.Destroy(_GameObject);
    }

    private void ClearPortalEntrance()
    {
        if (IsPortalEntrance == false)
            return;

        IsPortalEntrance = false;
        UnityEngine.Object.Destroy(_portalEntranceSpriteGO);
        _portalEntranceSpriteGO = null;
        _portalEntrancePlane = null;
    }

    private void ClearPortalExit()
    {
        if (IsPortalExit == false)
            return;

        IsPortalExit = false;
        UnityEngine.Object.Destroy(_portalExitSpriteGO);
        _portalExitSpriteGO = null;
        _portalExitPlane = null;
    }

    /// <summary>
    /// Stop(true) also stops child particle systems before each one goes back to its pool.
    /// </summary>
    private void ClearAllTileFX()
    {
        foreach (var fx in _tileFXs)
        {
            var particle = fx.Value;
            particle.Stop(true);

            var poolForType = GetObjectPoolForType(fx.Key);
            poolForType.ReturnToPool(particle);
        }

        _tileFXs.Clear();
    }

    /// <summary>
    /// Returns the FX type that should be used for the given TileTransitionType
    /// </summary>
    /// <returns>The FX type.</returns>
    /// <param name="tileTransitionType">Tile transition type.</param>
    private TileFXType GetFXTypeForTransitionType(TileTransitionType tileTransitionType)
    {
        // Both clearable transitions share one effect, so only one of them can be playing on a
        // tile at a time. Any value not listed falls back to the clearable effect.
        switch (tileTransitionType)
        {
            case TileTransitionType.CLEARABLE1_EXPLODE:
            case TileTransitionType.CLEARABLE2_EXPLODE:
                return TileFXType.CLEARABLE_EXPLODE;

            case TileTransitionType.ICE_EXPLODE:
                return TileFXType.ICE_EXPLODE;

            case TileTransitionType.GLUMP_DOOR_REBUILD:
                return TileFXType.GLUMP_DOOR_REBUILD;

            default:
                return TileFXType.CLEARABLE_EXPLODE;
        }
    }

    #region Visible On Board functionality

    public bool VisibleOnBoard { get; set; }

    /// <summary>
    /// Disable and Enable act only when the state actually changes, so calling either of them twice
    /// in a row has no further effect.
    /// </summary>
    public void Disable()
    {
        if (VisibleOnBoard)
        {
            VisibleOnBoard = false;

            if (_GameObject != null)
            {
                _GameObject.SetActive(false);
            }
        }
    }

    public void Enable()
    {
        if (!VisibleOnBoard)
        {
            VisibleOnBoard = true;

            if (_GameObject != null)
            {
                _GameObject.SetActive(true);
            }
        }
    }

    public void Open()
    {
        // This uses exact equality, not a flag test, so a TREEHOUSE tile that has any other flag
        // set does not open.
        if (_tileType == TileType.TREEHOUSE)
        {
            SetSpriteOverlay("doorOpen");
        }
    }

    private void PlayTileTransition(TileTransitionType tileTransitionType)
    {
        TileFXType tileFxType = GetFXTypeForTransitionType(tileTransitionType);

        // An effect already stored for this type is reactivated and restarted instead of taking a
        // second one from the pool.
        if (_tileFXs.ContainsKey(tileFxType))
        {
            ParticleSystem particleSystem = _tileFXs[tileFxType];
            particleSystem.gameObject.SetActive(true);
            particleSystem.Play();
        }
        else
        {
            ObjectPool poolForType = GetObjectPoolForType(tileFxType);

            var particleObject = poolForType.GetPooledObjectAndReParent(_GameObject.transform) as ParticleSystem;

            if (_overlaySpriteGO != null)
            {
                // Adds the overlay's local z to the pooled object's z, so the effect is drawn at
                // the overlay's depth instead of the underlay's depth.
                Vector3 pos = particleObject.gameObject.transform.localPosition;
                pos.z += _overlaySpriteGO.transform.localPosition.z;

                particleObject.gameObject.transform.localPosition = pos;
            }

            particleObject.gameObject.SetLayerRecursively(Defines.TilesLayer);

            if (particleObject)
            {
                _tileFXs[tileFxType] = particleObject;

                particleObject.Play();
            }
        }
    }

    /// <summary>
    /// Closing plays the same four frames in reverse order. The underlay plane must already exist,
    /// because it is used here without a null check.
    /// </summary>
    public void PlayGlumpSpawnTransition(bool open)
    {
        List<string> spriteList = new List<string>() { "glumpSpawner", "glumpSpawner2", "glumpSpawner3", "glumpSpawner4" };

        if (open == false)
            spriteList.Reverse();

        if (open)
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_DOOR_OPEN);

        // The arguments are the frame list and the number 16, passed on to PlaySpriteAnimation.
        _underlayPlane.PlaySpriteAnimation(spriteList,16);
	}

    /// <summary>
    /// The state must be from 0 to 3, because it indexes the four-entry frame array directly.
    /// </summary>
    public void VisualiseTileRebuild(int state)
    {
        SetSpriteUnderlay(_animationFrames[state]);
    }

    public void VisualiseTileParticleRebuild(int state) {
        // With four frames the limit is 3, so particles play only for states 0, 1 and 2.
        if (state >= (_animationFrames.Length - 1)) {
            return;
        }

        PlayTileTransition(TileTransitionType.GLUMP_DOOR_REBUILD);
    }

    /// <summary>
    /// Sets up/creates the main tile sprite plane
    /// </summary>
    /// <param name="required">If set to <c>true</c> required.</param>
    public void RequiredMainSprite(bool required)
    {
        if (required && _mainSpriteGO == null)
        {
            _mainSpriteGO = (GameObject)UnityEngine.Object.Instantiate(BoardViewSetup.Instance._SpriteSheetPlane);
            _mainSpriteGO.name = "Main Sprite";

            _mainSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);

            _mainSpriteGO.transform.localPosition = new Vector3(_mainSpriteGO.transform.localPosition.x, _mainSpriteGO.transform.localPosition.y, 0);

            _tilePlane = _mainSpriteGO.GetComponent<SpriteSheetPlane>();

            _tilePlane.Setup(BoardViewSetup.Instance._BoardAtlas, _clippingMask, BoardViewSetup.Instance.SharedSpriteSheetPlaneMaterial);

            _mainSpriteGO.transform.localScale = new Vector3(Defines.TileWidth, Defines.TileHeight, 1);

            _tilePlane.gameObject.SetLayerRecursively(Defines.TilesLayer);
        }
        else if (required == false && _mainSpriteGO != null)
        {
            UnityEngine.Object.Destroy(_mainSpriteGO);
            _mainSpriteGO = null;
            _tilePlane = null;
        }
    }

    /// <summary>
    /// Sets up/creates the overlay plane
    /// </summary>
    /// <param name="required">If set to <c>true</c> required.</param>
    public void RequiresOverlay(bool required)
    {
        if (required && _overlaySpriteGO == null)
        {
            _overlaySpriteGO = (GameObject)UnityEngine.Object.Instantiate(BoardViewSetup.Instance._SpriteSheetPlane);
            _overlaySpriteGO.name = "Overlay Sprite";

            _overlaySpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);

            // The overlay is placed at TILE_OVERLAY_Z_DEPTH so it draws above gems.
            // PlayTileTransition reads this depth when it positions particle effects.
            _overlaySpriteGO.transform.localPosition = new Vector3(_overlaySpriteGO.transform.localPosition.x, _overlaySpriteGO.transform.localPosition.y, TILE_OVERLAY_Z_DEPTH);

            _overlayPlane = _overlaySpriteGO.GetComponent<SpriteSheetPlane>();

            _overlayPlane.Setup(BoardViewSetup.Instance._BoardAtlas, _clippingMask, BoardViewSetup.Instance.SharedSpriteSheetPlaneMaterial);

            _overlaySpriteGO.transform.localScale = new Vector3(Defines.TileWidth, Defines.TileHeight, 1);

            _overlayPlane.gameObject.SetLayerRecursively(Defines.TilesLayer);
        }
        else if (required == false && _overlaySpriteGO != null)
        {
            UnityEngine.Object.Destroy(_overlaySpriteGO);
            _overlaySpriteGO = null;
            _overlayPlane = null;
        }
    }

    /// <summary>
    /// Sets up/creates the path plane, this is the piece of the board that the
    /// path goes through, under the actual tile
    /// </summary>
    /// <param name="required">If set to <c>true</c>  underlay required.</param>
    public void RequiresUnderlay(bool required)
    {
        if (required && _underlaySpriteGO == null)
        {
            _underlaySpriteGO = (GameObject)UnityEngine.Object.Instantiate(BoardViewSetup.Instance._SpriteSheetPlane);

            _underlaySpriteGO.name = "Underlay Sprite";

            _underlaySpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);

            _underlaySpriteGO.transform.localPosition = new Vector3(_underlaySpriteGO.transform.localPosition.x, _underlaySpriteGO.transform.localPosition.y, TILE_UNDERLAY_Z_DEPTH);

            _underlayPlane = _underlaySpriteGO.GetComponent<SpriteSheetPlane>();

            _underlayPlane.Setup(BoardViewSetup.Instance._BoardAtlas, _clippingMask, BoardViewSetup.Instance.SharedSpriteSheetPlaneMaterial);

            _underlaySpriteGO.transform.localScale = new Vector3(Defines.TileWidth, Defines.TileHeight, 1);

            _underlayPlane.gameObject.SetLayerRecursively(Defines.TilesLayer);
        }
        else if (required == false && _underlaySpriteGO != null)
        {
            // The river particles are parented under this underlay object, so they are stopped and
            // returned to their pool before the underlay is destroyed.
            if (_tileFXs.ContainsKey(TileFXType.RIVER))
                RemoveConveyorParticles(TileFXType.RIVER);

            UnityEngine.Object.Destroy(_underlaySpriteGO);
            _underlaySpriteGO = null;
            _underlayPlane = null;
        }
    }

    public void SetAsPath(PathType pathType, Orientation orientation)
    {
        // Treehouse tiles may also use this method; any other tile that is not a path throws here.
        if ((_tileType & TileType.PATH) == 0 && (_tileType & TileType.TREEHOUSE) == 0)
            throw new System.InvalidOperationException("Trying to set path on a tile that is not a path!");

        SetSpriteUnderlay(TileUtil.GetPathSpriteFor(pathType));

        if ((_tileType & TileType.TREEHOUSE) == 0)
        {
            // Angles are about z: Up is 0, Right 270, Down 180 and Left 90. Treehouse tiles use
            // the same mapping turned by a further 180 degrees, so Up maps to 180.
            switch(orientation)
            {
                case TileView.Orientation.Up:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;

                case TileView.Orientation.Right:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,270));
                    break;

                case TileView.Orientation.Down:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,180));
                    break;

                case TileView.Orientation.Left:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,90));
                    break;
            }
        }
        else
        {
            switch(orientation)
            {
                case TileView.Orientation.Up:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,180));
                    break;

                case TileView.Orientation.Right:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,90));
                    break;

                case TileView.Orientation.Down:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,0));
                    break;

                case TileView.Orientation.Left:
                    _underlayPlane.transform.localRotation = Quaternion.Euler(new Vector3(0,0,270));
                    break;
            }
        }

        // Stored after drawing so that later redraws reproduce the same piece and rotation.
        _pathType = pathType;

        _orientation = orientation;
    }

    public void SetAsConveyorBelt(ConveyorBeltType conveyorBeltType, TileView.Orientation orientationFrom, TileView.Orientation orientationTo)
    {
        // Only tiles that have the CONVEYOR_BELT flag may use this method; any other tile throws
        // here.
        if ((_tileType & TileType.CONVEYOR_BELT) == 0)
            throw new System.InvalidOperationException("Trying to set conveyor belt on a tile that is not a conveyor belt!");

        SetSpriteUnderlay(TileUtil.GetConveyorBeltSpriteFor(conveyorBeltType, orientationFrom, orientationTo));

        bool flippedCorner = false;

        if ((conveyorBeltType & ConveyorBeltType.Corner) != 0)
        {
            Vector3 scale = new Vector3(1,1,1);
            CornerType ct = TileUtil.GetCornerType(orientationFrom, orientationTo);

            // Right-hand corners reuse the left-hand corner sprite, mirrored by setting the
            // underlay's x scale to -1.
            if (ct == CornerType.TopRight || ct == CornerType.BottomRight)
            {
                flippedCorner = true;

                scale = new Vector3(-1,1,1);
            }

            _underlayPlane.transform.localScale = scale;

            // Corner pieces drop any existing river effect. If the piece is not also an End, the
            // branch below then takes a fresh one from the pool.
            if (_tileFXs.ContainsKey(TileFXType.RIVER))
            {
                RemoveConveyorParticles(TileFXType.RIVER);
            }
        }

        if ((conveyorBeltType & ConveyorBeltType.End) == 0)
        {
            Quaternion rotx = Quaternion.identity;
            Vector3 localPosition = Vector3.zero;
            float startRotation = 0;

            switch (orientationTo)
            {
                case Orientation.Left:
                    rotx = Quaternion.Euler(0, 270, 90);
                    // Horizontal flows use a start rotation of a quarter turn (π/2 radians);
                    // vertical flows use 0.
                    startRotation = Mathf.PI * 0.5f;
                    // The particles are parented to the underlay, so on a mirrored corner the sign
                    // of x is swapped to cancel the -1 scale. For example, Left gives -0.3
                    // normally and 0.3 when mirrored.
                    localPosition.x = flippedCorner ? 0.3f : -0.3f;
                    break;
                case Orientation.Right:
                    rotx = Quaternion.Euler(0, 90, 90);
                    startRotation = Mathf.PI * 0.5f;
                    localPosition.x = flippedCorner ? -0.3f : 0.3f;
                    break;
                case Orientation.Down:
                    rotx = Quaternion.Euler(270, 0, 0);
                    startRotation = 0;
                    localPosition.y = 0.3f;
                    break;
                case Orientation.Up:
                    rotx = Quaternion.Euler(90, 0, 0);
                    startRotation = 0;
                    localPosition.y = -0.3f;
                    break;
                default:
                    break;
            }

            // Setup the conveyor belt particle generator
            ParticleSystem riverParticles;

            if (_tileFXs.ContainsKey(TileFXType.RIVER))
            {
                riverParticles = _tileFXs[TileFXType.RIVER];
            }
            else
            {
                ObjectPool riverParticlePool = GetObjectPoolForType(TileFXType.RIVER);
                // Parenting the particles to the underlay is why RequiresUnderlay has to remove
                // them before it destroys that plane.
                riverParticles = riverParticlePool.GetPooledObjectAndReParent<ParticleSystem>(_underlaySpriteGO.gameObject.transform);

                riverParticles.gameObject.SetLayerRecursively(Defines.TilesLayer);
                riverParticles.Play();

                _tileFXs[TileFXType.RIVER] = riverParticles;
            }

            // The position and rotations are applied on every call, so a reused particle system is
            // re-aimed whenever the belt's direction changes.
            riverParticles.transform.localPosition = localPosition;
            riverParticles.startRotation = startRotation;
            riverParticles.transform.localRotation = rotx;
        }
        else
        {
            // End tile, remove conveyor belt
            if (_tileFXs.ContainsKey(TileFXType.RIVER))
            {
                RemoveConveyorParticles(TileFXType.RIVER);
            }
        }

        _conveyorBeltType = conveyorBeltType;

        _orientationFrom = orientationFrom;
        _orientationTo = orientationTo;
    }

    /// <summary>
    /// The entry is removed from the dictionary before the system is returned to the pool, so
    /// Update and ClearAllTileFX cannot return it a second time. The caller must make sure the key
    /// exists, because the indexer throws otherwise.
    /// </summary>
    private void RemoveConveyorParticles(TileFXType type)
    {
        ObjectPool pool = GetObjectPoolForType(type);

        var particleSystem = _tileFXs[type];
        _tileFXs.Remove(type);

        particleSystem.Stop();
        pool.ReturnToPool(particleSystem);
    }

    /// <summary>
    /// Each of these helpers creates its plane on demand before setting the sprite, so callers need
    /// not set the plane up first.
    /// </summary>
    protected void SetSprite(string spriteName)
    {
        RequiredMainSprite(true);

        _tilePlane.SetSprite(spriteName);
    }

    protected void SetSpriteOverlay(string spriteName)
    {
        RequiresOverlay(true);

        _overlayPlane.SetSprite(spriteName);
    }

    protected void SetSpriteUnderlay(string spriteName)
    {
        RequiresUnderlay(true);

        _underlayPlane.SetSprite(spriteName);
    }

    private ObjectPool GetObjectPoolForType(TileFXType type)
    {
        switch (type)
        {
            case TileFXType.CLEARABLE_EXPLODE:
                return _blockJellyClearPool;

            case TileFXType.GLUMP_DOOR_REBUILD:
                return _glumpDoorRebuildPool;

            case TileFXType.ICE_EXPLODE:
            {
                return _iceExplodePool;
            }

            case TileFXType.RIVER:
                return _riverPool;

            // Any effect type without a pool throws here instead of returning null.
            default:
                throw new ArgumentOutOfRangeException("type");
        }
    }

    #endregion
}
}
