/*
 * Turns board model events (tiles created, gems changed or moved through portals and belts,
 * boosts, reshuffles, shields, locks) into GameObjects and animations under one root object, in a
 * root-then-GemRoot hierarchy. The constructor builds that hierarchy and sets the visible bounds
 * and centring; ProcessTilesCreatedEvent then fills the tile grid and builds the path art, belt
 * art, background border, highlight and selection marker. Each Update places the root at
 * _centeredPosition plus the scroll offsets, turns off views outside the camera span, and, when a
 * flag asks for it, re-renders the clipping mask and hands it to materials and views. Most
 * handlers take a completion callback and call it either at once or when their animation ends. The
 * model-to-view maps, _gemViews and _currentVisualBoost are shared by all handlers and are torn
 * down by ClearBoard, ResetForRetry and Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonTypes;
using UnityEngine;

namespace Match3
{
    public class AnimatedBoardView : BoardView
    {

        /// <summary>
        /// The constructor reads everything it needs from the level description before any tiles
        /// exist, so the grids start empty. CalculateBoardBounds runs before CenterBoard, which
        /// reads MinX, MinY, _actualWidth and _actualHeight to place the board on screen.
        /// </summary>
        public AnimatedBoardView(LevelDescription levelDescription,
            GameObject parent) : base()
        {
            // _desaturation is static, so it is shared by every board instance; it is reset here
            // because each new GemView takes its starting value from it.
            _desaturation = 0.0f;

            // The level mode decides three things later on: whether the background gets the clip
            // mask, which screen-height share CenterBoard uses, and whether moving gems are
            // desaturated.
            _levelMode = levelDescription.LevelMode;

            xOffset = Defines.BoardXOffset;
            _boardClipping = new BoardClipping();

            // The root takes the parent's layer and is parented with its world transform kept, so
            // the parent's placement does not move it on creation.
            _GameObject = new GameObject("AnimatedBoardView");
            _GameObject.layer = parent.layer;
            _GameObject.transform.SetParentMaintainingTransform(parent.transform);

            // The class itself starts coroutines through this component, so the delayed callbacks
            // and lock rebuilds run only while this component's GameObject is alive and active.
            _animatedBoardViewComponent = _GameObject.AddComponent<AnimatedBoardComponent>();

            // GemRoot holds the gem views, the boss hand and the boost visuals, and those visuals
            // copy its layer.
            _GemRoot = new GameObject("GemRoot");
            _GemRoot.layer = _GameObject.layer;
            _GemRoot.transform.SetParentMaintainingTransform(_GameObject.transform);

            _Border = new GameObject("Background");
            // A 180 degree turn about Y followed by one about Z equals a single 180 degree turn
            // about X, so the background ends up with its y and z axes flipped.
            _Border.transform.Rotate(Vector3.up, 180.0f);
            _Border.transform.Rotate(Vector3.forward, 180.0f);
            _Border.transform.SetParentMaintainingTransform(_GameObject.transform);

            // Time.time is in seconds, so the hint becomes due six seconds after the board is
            // built; ResetForRetry sets the same delay again.
            _timeToShowHint = Time.time + 6.0f;

            _gridSize = new Size2DInt(levelDescription.LevelSize.width, levelDescription.LevelSize.height);
            // The path and belt positions are copied into new lists, and UpdatePathTiles and
            // UpdateConveyorBeltTiles walk these copies in order.
            _pathPositions = new List<Vector2Int>(levelDescription.PathPositions);
            _conveyorBeltPositions = new List<Vector2Int>(levelDescription.ConveyorBeltPositions);

            // An empty reward name leaves _moshlingReward null, which later makes the constructor
            // tell the HUD that the moshling animation has already been done.
            _moshlingReward = levelDescription.MoshlingReward != string.Empty
                ? MoshlingLoader.LoadMoshling(levelDescription.MoshlingReward)
                : null;

            // Both grids are indexed [x, y] and sized width by height; ProcessTilesCreatedEvent
            // fills them at each tile's position.
            _tileViews = new TileView[_gridSize.width, _gridSize.height];
            _tileRef = new TileRef[_gridSize.width, _gridSize.height];

            //bit of a hack, but if we're not using the GameHud, then don't instantiate
            if (GameViewRoot.Instance != null)
            {
                // The boss hand exists only when GameViewRoot is present. Otherwise _bossHand
                // stays null, and both swap handlers skip the hand animation.
                GameObject bossHandObj = (GameObject)UnityEngine.Object.Instantiate(GameViewRoot.Instance._BossHandPrefab);
                bossHandObj.transform.SetParentMaintainingTransform(_GemRoot.transform);
                _bossHand = bossHandObj.GetComponent<BossHand>();
                _bossHand.gameObject.SetActive(false);
            }

            // Setup bounds for clipping etc
            MinVisibleBounds = new Vector2Int(0, 0);
            // The visible window is at most eight cells on each axis (indices 0 to 7). For
            // example, a 9 by 6 level gives MaxVisibleBounds (7, 5).
            MaxVisibleBounds = new Vector2Int(Mathf.Min(7, levelDescription.LevelSize.width - 1),
                                  Mathf.Min(7, levelDescription.LevelSize.height - 1));

            // The starting window is kept so ResetForRetry can put the bounds back after the board
            // has scrolled.
            _initialMaxVisibleBounds = MaxVisibleBounds;

            // Setup positions etc
            _tilesStartPosition = new Vector2(-Width * 0.5f, Height * 0.5f);
            
            // Center the tiles vertically for odd-numbered grids
            if (_gridSize.height % 2 == 1)
            {
                // For an odd number of rows the start position drops half a tile. Update also adds
                // 0.5 to the root's y for odd heights.
                _tilesStartPosition.y -= Defines.TileHeight / 2;
            }

            CalculateBoardBounds(levelDescription);

            CenterBoard();
            
            // This is a special case to remove the animation that happens on start when we might not have one
            if (_moshlingReward == null && GameVisuals.Instance != null)
            {
                // This runs only when there is no reward to animate and a HUD is present; without
                // GameVisuals it is skipped.
                GameVisuals.Instance._GameHUD._HeroModeUI.MoshlingAnimated();
            }
        }

        // Warning: Has side effects
        private void CreateBackground()
        {
            // AddBorderToGameObject sets the border's localPosition itself, so the +4 z push has
            // to come after it; done first, it would be overwritten.
            AddBorderToGameObject(_Border, SingletonBehaviour<BoardViewSetup>.Instance.BoardBackgroundMaterial);
            _Border.transform.localPosition = _Border.transform.localPosition + new Vector3(0,0,4.0f);
        }

        /// <summary>
        /// The replacement shader is static and loaded lazily by DoBoardClipUpdate. Dispose sets it
        /// back to null so the next clip pass loads it again.
        /// </summary>
        static Shader _replacementShader = null;

        /// <summary>
        /// Shared by every board instance; it is read when a GemView is constructed, and
        /// ResetForRetry sets it back to zero.
        /// </summary>
        public static float _desaturation;

        private GameObject _Border;

        /// <summary>
        /// Owns the clipping mask texture that tiles, gems and materials sample. Dispose releases
        /// it.
        /// </summary>
        private BoardClipping _boardClipping;

        /// <summary>
        /// Root of every view this board creates; Update moves it each frame and SetScale scales
        /// it.
        /// </summary>
        public GameObject _GameObject = null;
        public GameObject _GemRoot = null;

        /// <summary>
        /// A MonoBehaviour on the root, used to run this class's coroutines.
        /// </summary>
        private AnimatedBoardComponent _animatedBoardViewComponent;

        private GameObjectPoolContainer _gameObjectPoolContainer;

        /// <summary>
        /// Set by CenterBoard. Update adds the x and y offsets to it, and both model-position
        /// lookups measure from it.
        /// </summary>
        private Vector3 _centeredPosition = Vector3.zero;
        
        /// <summary>
        /// Null when GameViewRoot was missing at construction; every use is guarded by a null check
        /// or an AI-player check.
        /// </summary>
        private BossHand _bossHand;

        /// <summary>
        /// Created by CreateTileHighlight; HighlightTiles sets it up again with each new set of
        /// cells.
        /// </summary>
        private Border _tileHighlightBorder;
        /// <summary>
        /// Loaded once from the asset bundle and kept. DoBoardClipUpdate gives it the clip mask and
        /// Dispose drops the reference.
        /// </summary>
        private Material _tileHighlightMaterial;

        private List<Vector2Int> _pathPositions;
        private List<Vector2Int> _conveyorBeltPositions;

        /// <summary>
        /// Created on the first shield-applied event and reused afterwards.
        /// </summary>
        private ShieldBorderParent _shieldBorderParent;

        /// <summary>
        /// This collects every Normal or TreeHouse cell into a set and gives that set to the Border
        /// component, which draws around those cells. It reads TileType from every cell of
        /// _tileViews, so every cell must already have a view; ProcessTilesCreatedEvent calls it
        /// only after its fill loop.
        /// </summary>
        private void AddBorderToGameObject(GameObject gameObject, Material material)
        {
            HashSet<Vector2Int> solidTilePositions = new HashSet<Vector2Int>();
            for (int x = 0; x < _tileViews.GetLength(0); x++)
            {
                for (int y = 0; y < _tileViews.GetLength(1); y++)
                {
                    if (TileUtil.IsNormal(_tileViews[x, y].TileType) || TileUtil.IsTreeHouse(_tileViews[x, y].TileType))
                    {
                        solidTilePositions.Add(new Vector2Int(x, y));
                    }
                }
            }
            // Objects on GameBorderLayer are the only ones DoBoardClipUpdate draws into the clip
            // mask, so this layer is what lets the border shape the mask.
            gameObject.layer = Defines.GameBorderLayer;
            Border border = gameObject.GetComponent<Border>();
            // An existing Border component is reused, so calling this again on the same object
            // sets it up again instead of adding a second component.
            if (border == null)
            {
                border = gameObject.AddComponent<Border>();
            }
            border.Setup(material, solidTilePositions);

            // The object is placed half a tile left and half a tile up from cell (-1, -1), the
            // cell diagonally outside the grid's first corner. Both offsets use TileWidth.
            gameObject.transform.localPosition = GetPixelPositionForGridPosition(new Vector2Int(-1, -1)).ToVector3(0.0f) +
                                                 new Vector3(-Defines.TileWidth / 2.0f, Defines.TileWidth / 2.0f, 0);
        }

        /// <summary>
        /// The highlight goes on the border layer like the background, so it is also drawn into the
        /// clip mask. It holds no cells until HighlightTiles is called.
        /// </summary>
        private void CreateTileHighlight()
        {
            GameObject tileHighlight = new GameObject("TileHighlight");
            _tileHighlightBorder = tileHighlight.AddComponent<Border>();
            tileHighlight.layer = Defines.GameBorderLayer;
            
            if (_tileHighlightMaterial == null)
            {
                // The asset key has the form "bundle:path". The load is skipped when the material
                // is already held, so repeated creation does not load it again.
                _tileHighlightMaterial = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Material>(string.Format("{0}:{1}", "GameAssets", "Materials/Game/TileHighlightBackground"));
            }
            
            // Rotating it here makes it face the right way
            tileHighlight.transform.Rotate(Vector3.up, 180.0f);
            tileHighlight.transform.Rotate(Vector3.forward, 180.0f);

            // The position is set in world space and then kept when the object is parented under
            // the root. Its z ends 4 units on the opposite side from the background's +4.
            tileHighlight.transform.position = GetPixelPositionForGridPosition(new Vector2Int(-1,-1)).ToVector3(0.0f) +
                                                 new Vector3(-Defines.TileWidth / 2.0f, Defines.TileWidth / 2.0f, 0);
            tileHighlight.transform.position = tileHighlight.transform.position + new Vector3(0, 0, -4.0f);
            tileHighlight.transform.SetParentMaintainingTransform(_GameObject.transform);
        }

        private GameObject _tileSelectionMarkerGameObject;

        private void CreateTileSelectionMarker()
        {
            // The marker prefab is instantiated inactive and parented under the root; DeselectTile
            // hides it again.
            _tileSelectionMarkerGameObject = (GameObject)UnityEngine.Object.Instantiate(SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(string.Format("{0}:{1}", "GameAssets", "prefabs/TileSelectionMarker")));
            _tileSelectionMarkerGameObject.SetActive(false);
            _tileSelectionMarkerGameObject.transform.SetParentMaintainingTransform(_GameObject.transform);
        }

        public void HighlightTiles(IEnumerable<Vector2Int> tiles)
        {
            // A null argument becomes an empty set, which clears the highlight. Duplicate
            // positions collapse in the HashSet. CreateTileHighlight must have run first, or
            // _tileHighlightBorder is null.
            HashSet<Vector2Int> positionsToHighlight = tiles == null ? new HashSet<Vector2Int>() : new HashSet<Vector2Int>(tiles);
            _tileHighlightBorder.Setup(_tileHighlightMaterial, positionsToHighlight);
        }

        public override void BoardViewFrameStarted()
        {
            base.BoardViewFrameStarted();
        }
        public override void SetSelectedTile(Vector2Int position)
        {
        }

        public override void DeselectTile()
        {
            // Needs the marker from CreateTileSelectionMarker. ResetForRetry calls this first, so
            // a retry also needs the tiles to have been created once.
            _tileSelectionMarkerGameObject.SetActive(false);
        }

        /// <summary>
        /// This toggles a bool that lets the board refresh itself on the next frame.
        /// The state is reset automatically inside the DoBoardClipUpdate, so this method
        /// only needs to be called once.
        /// </summary>
        public void ForceBoardClippingUpdate()
        {
            _needToUpdateClippedView = true;
            // Clearing the continual flag here is what ends ContinuallyForceBoardClippingUpdate.
            // The one-shot flag is cleared in DoBoardClipUpdate only once a pass gets past its
            // early returns, so a missing material or an unready mask leaves the request in place
            // for the next Update.
            _continuallyNeedsToUpdateClippedView = false;
        }

        /// <summary>
        /// Continually tells the board to recalculate clipping every frame until it is manually stopped by 
        /// the ForceBoardClippingUpdate() method. USE SPARINGLY.
        /// </summary>
        public void ContinuallyForceBoardClippingUpdate()
        {
            // While this flag is set, Update calls DoBoardClipUpdate every frame, whatever the
            // one-shot flag says.
            _continuallyNeedsToUpdateClippedView = true;
        }

        /// <summary>
        /// The pass refreshes the mask state, hands the mask to materials and views, renders the
        /// border layer into it with a borrowed camera, restores the camera, then turns tile
        /// rendering off again and refreshes the tile visuals. The camera changes and their restore
        /// are in the same call and must stay paired.
        /// </summary>
        public void DoBoardClipUpdate()
        {
            // Without the background material there is nothing to clip. This return comes before
            // the flag is cleared, so the request stays pending.
            if (SingletonBehaviour<BoardViewSetup>.Instance.BoardBackgroundMaterial == null)
            {
                return;
            }

            //If the clipping mask isn't created yet, we're just going to skip this frame.
            _boardClipping.Update();
            // _boardClipping.Update() runs first so the mask can be created or resized before
            // IsCreated is checked.
            if (!_boardClipping.ClippingMask.IsCreated())
            {
                return;
            }

            //We're about to update everything, so turn off the request until we want to do it again.
            _needToUpdateClippedView = false;

            Camera cameraToUse = null;
            // GameViewCamera is used when it exists; otherwise Camera.main is used.
            if (GameViewCamera.Instance == null)
            {
                cameraToUse = Camera.main;
            }
            else
            {
                cameraToUse = GameViewCamera.Instance.camera;
            }

            if (cameraToUse == null)
            {
                return;
            }

            // We need to tell the background material about the clip mask so it can actually do some clipping to mushrooms etc
            if (_levelMode == LevelDescription.LevelModeType.Dig)
            {
                // Only Dig levels pass the mask to the background material; other modes leave that
                // material's mask as it was.
                SingletonBehaviour<BoardViewSetup>.Instance.BoardBackgroundMaterial.SetTexture("_ClipMask", _boardClipping.ClippingMask);
            }

            // We need to tell the background material about the clip mask so it can actually do some clipping to flashes
            if (_tileHighlightMaterial != null)
            {
                // The highlight material exists only after CreateTileHighlight has run, so it is
                // null-checked before use.
                _tileHighlightMaterial.SetTexture("_ClipMask", _boardClipping.ClippingMask);
            }

            foreach (var kvp in _modelToViewTileMapping)
            {
                TileView tileView = kvp.Value;
                // Only Normal and TreeHouse tiles get EnableRendering, the same types
                // AddBorderToGameObject counts as solid. Every tile view gets the new mask either
                // way.
                if (TileUtil.IsNormal(tileView.TileType) || TileUtil.IsTreeHouse(tileView.TileType))
                {
                    tileView.EnableRendering();
                }
                tileView.SetClippingMask(_boardClipping.ClippingMask);
            }

            foreach (var kvp in _modelToViewGemMapping)
            {
                GemView gemView = kvp.Value;

                //We need to give everything this new ClippingMask, so that the refreshing of the Jelly background uses
                //this texture to restrict where it is drawn.
                gemView.SetClippingMask(_boardClipping.ClippingMask);
            }

            if (_replacementShader == null)
            {
                // The replacement shader is loaded lazily on the first pass, and again after
                // Dispose has cleared it.
                _replacementShader = Defines.CLIP_GENERATION_SHADER;
            }

            //These are the calls which set up and then draw the mask.
            CameraClearFlags cachedClearFlags = cameraToUse.clearFlags;
            // Clear flags and background colour are saved so they can be restored after the
            // render. The camera then clears to a colour, draws only GameBorderLayer, and writes
            // into the mask texture.
            Color cachedBackgroundColor = cameraToUse.backgroundColor;

            cameraToUse.clearFlags = CameraClearFlags.Color;
            cameraToUse.cullingMask = 1<<Defines.GameBorderLayer;
            cameraToUse.targetTexture = _boardClipping.ClippingMask;

            // In the BigScreen scene the culling mask is zero, so the render draws nothing and the
            // mask is only cleared to transparent black.
            if (Application.loadedLevelName == "BigScreen")
            {
                cameraToUse.backgroundColor = new Color(0, 0, 0, 0);
                cameraToUse.cullingMask = 0; // Nothing!!
                cameraToUse.Render();
            }
            else
            {
                cameraToUse.backgroundColor = new Color(0, 0, 0, 0);
                // An empty replacement tag makes Unity draw every visible object with the
                // replacement shader, so the border meshes are drawn into the mask only through
                // that shader.
                cameraToUse.RenderWithShader(_replacementShader, string.Empty);
            }

            //Restore defaults.
            cameraToUse.backgroundColor = cachedBackgroundColor;
            // Flags and colour return to their saved values, the target texture goes back to the
            // screen, and the culling mask is set to WholeGameLayerMask rather than to a saved
            // value.
            cameraToUse.clearFlags = cachedClearFlags;
            cameraToUse.targetTexture = null;
            cameraToUse.cullingMask = Defines.WholeGameLayerMask;

            // Loop over the TileViews once more, disabling rendering and refreshing their visuals.
            foreach (var kvp in _modelToViewTileMapping)
            {
                // The mask pass is over, so each tile turns rendering back off and rebuilds its
                // visual using the new mask.
                TileView tileView = kvp.Value;
                tileView.DisableRendering();
                tileView.RefreshVisual();
            }
        }

        /// <summary>
        /// Retry teardown runs in order: hide the marker, dispose all views, reset desaturation,
        /// the x offset and the hint timer, hide the shield, restore the visible window, recentre,
        /// stop any running boost visual, and finally run the base reset.
        /// </summary>
        public override void ResetForRetry()
        {
            DeselectTile();
            ClearBoard();

            // Set the camera back - we set these when we go into hero mode
            _desaturation = 0.0f;

            xOffset = Defines.BoardXOffset;
            _timeToShowHint = Time.time + 6.0f;

            if (_shieldBorderParent != null)
            {
                // The shield is hidden with an empty callback, because nothing waits on the hide
                // during a retry.
                _shieldBorderParent.Hide(() => { });
            }

            MinVisibleBounds = new Vector2Int(0, 0);
            MaxVisibleBounds = _initialMaxVisibleBounds;
            
            // CenterBoard runs after the bounds are restored, but it reads MinX, MinY and the
            // actual size, not these bounds.
            CenterBoard();

            if (_currentVisualBoost != null)
            {
                // The boost visual is stopped before its GameObject is destroyed.
                _currentVisualBoost.StopAndCleanup();
                UnityEngine.Object.Destroy(_currentVisualBoost.gameObject);
            }

            base.ResetForRetry();
        }

        public override void Update()
        {
            base.Update();

            // The camera call both reports and resets its size-changed state, so the board
            // recentres once per camera size change, not every frame.
            if (GameViewCamera.Instance != null && GameViewCamera.Instance.GetAndResetSizeHasBeenRefreshed())
            {
                CenterBoard();
            }

            // This guard sits after the base update and the recentre step; everything below needs
            // the root object.
            if (_GameObject == null)
            {
                return;
            }

            float extraVertical = 0.0f;

            if (_gridSize.height % 2 == 1)
            {
                extraVertical = 0.5f;
            }

            // The root's position is rebuilt each frame from _centeredPosition, the offsets, and a
            // 0.5 lift for odd heights. For example, with _centeredPosition (1, 2), xOffset 0.5,
            // yOffset 0 and 9 rows, the root goes to (1.5, 2.5, 0).
            _GameObject.transform.position = new Vector3(_centeredPosition.x + xOffset, _centeredPosition.y + yOffset + extraVertical, 0);

            if (IntroIsHappening== false)
            {
                // Off-screen culling is skipped during the intro, so views keep whatever enabled
                // state they had.
                UpdateGemVisibility();
            }

            if (_continuallyNeedsToUpdateClippedView || _needToUpdateClippedView || _boardIsScrolling)
            {
                // A clip pass runs when asked for continually, asked for once, or while the board
                // is scrolling.
                DoBoardClipUpdate();
            }
        }

        /// <summary>
        /// Every gem view and tile view is turned on or off depending on whether its world y lies
        /// within the camera's vertical span plus one tile on each side. Only y is tested; x is
        /// ignored.
        /// </summary>
        private void UpdateGemVisibility()
        {
            if (GameViewCamera.Instance != null)
            {
                // Loop over each gem and disable it if it's off screen
                Camera camera = GameViewCamera.Instance.camera;

                // Both screen points use x = 0; only their world y values are used for the span.
                Vector3 bottomLeft = camera.ScreenToWorldPoint(new Vector3(0, 0, 0));
                Vector3 topRight = camera.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));

                float rootTop = topRight.y + Defines.TileHeight;
                // With the camera's world span from -5 to 5 and TileHeight 1, views between -6 and
                // 6 stay enabled.
                float rootBottom = bottomLeft.y - Defines.TileHeight;

                if (_startingCameraHeight == 0.0f)
                {
                    // The first span measured becomes the reference; zero means no measurement has
                    // been taken yet.
                    _startingCameraHeight = rootTop - rootBottom;
                }

                // Looks a little weird but stops a bug where you see from grid height of 0 to camera bottom when you have a very small grid.
                if (rootTop - rootBottom < _startingCameraHeight / 2.0f)
                {
                    // When the span falls below half the first span, the whole pass is skipped and
                    // every view keeps its last state. For example, a first span of 12 and a
                    // current span of 5 skips, because 5 < 6.
                    return;
                }

                // The count is read once before the loop, so the list must not change while these
                // views are toggled.
                int count = _gemViews.Count;
                for (int i = 0; i < count; i++)
                {
                    GemView gemView = _gemViews[i];

                    Vector3 gemViewWorldSpacePosition = gemView._GameObject.transform.position;

                    if (gemViewWorldSpacePosition.y < rootBottom || gemViewWorldSpacePosition.y > rootTop)
                    {
                        // Disable and Enable are called every frame for every gem view, whether or
                        // not its state changed.
                        gemView.Disable();
                    }
                    else
                    {
                        gemView.Enable();
                    }
                }
                
                if (_tileViews != null)
                {
                    int boardWidth = _tileViews.GetLength(0);
                    int boardHeight = _tileViews.GetLength(1);

                    for (int x = 0; x < boardWidth; ++x)
                    {
                        for (int y = 0; y < boardHeight; ++y)
                        {
                            TileView tileView = _tileViews[x, y];

                            // Cells with no view, or a view whose GameObject is gone, are skipped.
                            if (tileView == null || tileView._GameObject == null)
                            {
                                continue;
                            }

                            Vector3 tileViewWorldSpacePosition = tileView._GameObject.transform.position;

                            if (tileViewWorldSpacePosition.y < rootBottom || tileViewWorldSpacePosition.y > rootTop)
                            {
                                tileView.Disable();
                            }
                            else
                            {
                                tileView.Enable();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each TileInfo becomes a TileView placed at its pixel position, with its portal marks,
        /// mapped by TileRef, and stored in both grids. The steps after the loop depend on that
        /// fill: the path and belt passes read the portal marks, and CreateBackground reads the
        /// type of every cell. The completion callback is called at the end, with nothing left
        /// running.
        /// </summary>
        protected override void ProcessTilesCreatedEvent(TilesCreatedEvent tileCreatedEvent, Action completeCallback)
        {
            foreach (TileInfo tileInfo in tileCreatedEvent.TileInfos)
            {
                // Each tile gets the current mask when it is created; DoBoardClipUpdate hands it
                // the mask again after each re-render.
                TileView tileView = new TileView(this, _GameObject, _boardClipping.ClippingMask, tileInfo.Type);
                if (tileInfo.IsEntrancePortal)
                {
                    // The portal marks must be set before UpdatePathTiles and
                    // UpdateConveyorBeltTiles run, because both read IsPortalEntrance and
                    // IsPortalExit to bridge jumps.
                    tileView.SetPortalEntrance(tileInfo.PortalIndex);
                }
                if (tileInfo.IsExitPortal)
                {
                    tileView.SetPortalExit(tileInfo.PortalIndex);
                }

                _modelToViewTileMapping.Add(tileInfo.TileRef, tileView);
                tileView.SetPosition(GetPixelPositionForGridPosition(tileInfo.Position));
                _tileViews[tileInfo.Position.x, tileInfo.Position.y] = tileView;
                _tileRef[tileInfo.Position.x, tileInfo.Position.y] = tileInfo.TileRef;
            }

            //If we were setup to show all the tiles (typically in the tutorial) then show all the tiles
            UpdateVisibleTiles();

            if (_showVisibleTiles)
            {
                ShowVisibleTiles();
            }

            // The new tiles have changed the border shape, so the next Update re-renders the mask.
            _needToUpdateClippedView = true;

            UpdatePathTiles();
            UpdateConveyorBeltTiles();
            CreateBackground();
            CreateTileHighlight();
            CreateTileSelectionMarker();

            completeCallback();
        }

        /// <summary>
        /// The path list is walked in order. For each cell, the previous and next entries are
        /// found, portal jumps are bridged, and the pair of neighbours decides whether the cell is
        /// a straight or a corner piece and which way it faces. (-1, -1) marks a missing neighbour.
        /// The last entry becomes _homeBoardPosition.
        /// </summary>
        private void UpdatePathTiles()
        {
            for (int pathIndex = 0; pathIndex < _pathPositions.Count; pathIndex++)
            {
                Vector2Int currentDirectionalIndex = _pathPositions[pathIndex];

                // Each path position must lie inside the grid and hold a tile view; it is used
                // without a check.
                TileView tileView = _tileViews[currentDirectionalIndex.x, currentDirectionalIndex.y];

                // (-1,-1) means there is no neighbouring path tile in that direction
                Vector2Int nextDirectionalIndex = new Vector2Int(-1, -1);
                // Both parts of a missing neighbour are -1, so the checks below test only .x.
                Vector2Int previousDirectionalIndex = new Vector2Int(-1, -1);

                if (pathIndex > 0)
                {
                    previousDirectionalIndex = _pathPositions[pathIndex - 1];

                    int portalOffsetX = Mathf.Abs(previousDirectionalIndex.x - currentDirectionalIndex.x);
                    int portalOffsetY = Mathf.Abs(previousDirectionalIndex.y - currentDirectionalIndex.y);
                    // This is a good time to check for a portal, and correct the index
                    if (portalOffsetX > 1 || portalOffsetY > 1 || (portalOffsetX > 0 && portalOffsetY > 0))
                    {
                        // Two entries count as non-adjacent when they are more than one cell apart
                        // on either axis or differ on both axes. For example, (2, 3) after (5, 3)
                        // has dx = 3. If the current tile is a portal exit, the previous neighbour
                        // is treated as the cell at y - 1. Otherwise the far cell is kept as it
                        // is.
                        if (tileView.IsPortalExit)
                        {
                            // This path was an exit portal previously, so it needs to be above the tile
                            previousDirectionalIndex = new Vector2Int(currentDirectionalIndex.x, currentDirectionalIndex.y - 1);
                        }
                    }
                }

                if (pathIndex < _pathPositions.Count - 1)
                {
                    nextDirectionalIndex = _pathPositions[pathIndex + 1];

                    int portalOffsetX = Mathf.Abs(nextDirectionalIndex.x - currentDirectionalIndex.x);
                    int portalOffsetY = Mathf.Abs(nextDirectionalIndex.y - currentDirectionalIndex.y);
                    // This is a good time to check for a portal, and correct the index
                    if (portalOffsetX > 1 || portalOffsetY > 1 || (portalOffsetX > 0 && portalOffsetY > 0))
                    {
                        // At a jump from a portal entrance, the next neighbour is treated as the
                        // cell at y + 1, so the piece is drawn as if the path went on straight in
                        // +y.
                        if (tileView.IsPortalEntrance)
                        {
                            // This path was an entrance portal previously, so it needs to be right of the tile
                            nextDirectionalIndex = new Vector2Int(currentDirectionalIndex.x, currentDirectionalIndex.y + 1);
                        }
                    }
                }

                // These defaults stay when no branch matches, for example a one-entry path with no
                // neighbours on either side.
                TileView.PathType pathType = TileView.PathType.Straight;
                TileView.Orientation pathOrientation = TileView.Orientation.Up;

                // Figure out whether it's a corner or straight, and the direction
                if (previousDirectionalIndex.x != -1 && nextDirectionalIndex.x != -1)
                {
                    // Each branch pairs the side the previous cell is on with the side of the next
                    // cell. For example, previous (3, 2), current (3, 3) and next (3, 4) give
                    // Straight, Right, while next (4, 3) gives Corner, Right. A bridged portal
                    // exit always lands in this first branch, because its previous neighbour is at
                    // y - 1.
                    if (previousDirectionalIndex.y < currentDirectionalIndex.y)
                    {
                        if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                        {
                            pathType = TileView.PathType.Straight;
                            pathOrientation = TileView.Orientation.Right;
                        }
                        else if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Right;
                        }
                        else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Up;
                        }
                    }
                    else if (previousDirectionalIndex.y > currentDirectionalIndex.y)
                    {
                        if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                        {
                            pathType = TileView.PathType.Straight;
                            pathOrientation = TileView.Orientation.Left;
                        }
                        else if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Down;
                        }
                        else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Left;
                        }
                    }
                    else if (previousDirectionalIndex.x < currentDirectionalIndex.x)
                    {
                        // Coming from the lower x, a turn toward lower y is Corner Up, a turn
                        // toward higher y is Corner Left, and going on in +x is Straight Down. For
                        // example, (1, 3) to (2, 3) to (2, 2) is Corner Up.
                        if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Up;
                        }
                        else if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Left;
                        }
                        else if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                        {
                            pathType = TileView.PathType.Straight;
                            pathOrientation = TileView.Orientation.Down;
                        }

                    }
                    else if (previousDirectionalIndex.x > currentDirectionalIndex.x)
                    {
                        // Coming from the higher x, a turn toward lower y is Corner Right, a turn
                        // toward higher y is Corner Down, and going on in -x is Straight Up.
                        if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Right;
                        }
                        else if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                        {
                            pathType = TileView.PathType.Corner;
                            pathOrientation = TileView.Orientation.Down;
                        }
                        else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                        {
                            pathType = TileView.PathType.Straight;
                            pathOrientation = TileView.Orientation.Up;
                        }

                    }
                }
                else if (nextDirectionalIndex.x != -1) // This is the start of the path
                {
                    // The first cell has only a next neighbour. A neighbour on the x axis gives Up
                    // and one on the y axis gives Right, whichever side it is on.
                    pathType = TileView.PathType.Straight;
                    if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                    {
                        pathOrientation = TileView.Orientation.Up;
                    }
                    else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                    {
                        pathOrientation = TileView.Orientation.Up;
                    }
                    else if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                    {
                        pathOrientation = TileView.Orientation.Right;
                    }
                    else if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                    {
                        pathOrientation = TileView.Orientation.Right;
                    }
                }
                else if (previousDirectionalIndex.x != -1) // This is the end of the path
                {
                    // The last cell has only a previous neighbour, and each of its four sides
                    // gives its own orientation.
                    pathType = TileView.PathType.Straight;
                    if (previousDirectionalIndex.x > currentDirectionalIndex.x)
                    {
                        pathOrientation = TileView.Orientation.Up;
                    }
                    else if (previousDirectionalIndex.x < currentDirectionalIndex.x)
                    {
                        pathOrientation = TileView.Orientation.Down;
                    }
                    else if (previousDirectionalIndex.y > currentDirectionalIndex.y)
                    {
                        pathOrientation = TileView.Orientation.Right;
                    }
                    else if (previousDirectionalIndex.y < currentDirectionalIndex.y)
                    {
                        pathOrientation = TileView.Orientation.Left;
                    }
                }

                if (pathIndex == _pathPositions.Count - 1)
                {
                    // The final path cell is stored as _homeBoardPosition; with an empty list the
                    // loop never runs and this is never set.
                    _homeBoardPosition = _pathPositions[pathIndex];
                }

                // Each path tile gets its piece type and facing set on its view.
                tileView.SetAsPath(pathType, pathOrientation);
            }
        }

        /// <summary>
        /// Belts are classified like paths with two differences: the ends may wrap round to each
        /// other, and each tile gets two facings. beforeTheTopOrientation is the direction
        /// travelled from the previous cell into this one, and topOrientation is the direction from
        /// this cell to the next, with +y as Up and +x as Right. An empty belt list does nothing.
        /// </summary>
        private void UpdateConveyorBeltTiles()
        {
            for (int conveyorBeltIndex = 0; conveyorBeltIndex < _conveyorBeltPositions.Count; conveyorBeltIndex++)
            {
                Vector2Int currentDirectionalIndex = _conveyorBeltPositions[conveyorBeltIndex];

                // As with paths, every belt position must hold a tile view.
                TileView tileView = _tileViews[currentDirectionalIndex.x, currentDirectionalIndex.y];

                // (-1,-1) means there is no neighbouring belt tile in that direction
                Vector2Int nextDirectionalIndex = new Vector2Int(-1, -1);
                Vector2Int previousDirectionalIndex = new Vector2Int(-1, -1);

                // Next position:
                if (conveyorBeltIndex <_conveyorBeltPositions.Count - 1)
                {
                    nextDirectionalIndex = _conveyorBeltPositions[conveyorBeltIndex + 1];

                    int portalOffsetX = Mathf.Abs(nextDirectionalIndex.x - currentDirectionalIndex.x);
                    int portalOffsetY = Mathf.Abs(nextDirectionalIndex.y - currentDirectionalIndex.y);

                    // This is a good time to check for a portal, and correct the index
                    if (portalOffsetX > 1 || portalOffsetY > 1 || (portalOffsetX > 0 && portalOffsetY > 0))
                    {
                        // At a jump out of a portal entrance, the next neighbour is moved to y +
                        // 1, the same bridge the path pass uses.
                        if (tileView.IsPortalEntrance)
                        {
                            // This path was an entrance portal previously, so it needs to be right of the tile
                            nextDirectionalIndex = new Vector2Int(currentDirectionalIndex.x, currentDirectionalIndex.y + 1);
                        }
                    }
                }
                else
                {
                    // We're at the end of the belt; if the first position is adjacent, the belt loops round to it.
                    Vector2Int startOfArray = _conveyorBeltPositions[0];
                    // The last entry's next neighbour becomes the first entry when the two are
                    // within one cell on both axes, diagonals included. A closed loop therefore
                    // gets two neighbours at both ends and no Start or End piece.
                    int portalOffsetX = Mathf.Abs(startOfArray.x - currentDirectionalIndex.x);
                    int portalOffsetY = Mathf.Abs(startOfArray.y - currentDirectionalIndex.y);
                    if (portalOffsetX <= 1 && portalOffsetY <= 1)
                    {
                        nextDirectionalIndex = new Vector2Int(startOfArray.x, startOfArray.y);
                    }
                }
                // Previous position: 
                if (conveyorBeltIndex > 0)
                {
                    // At a jump into a portal exit, the previous neighbour is moved to y - 1, so
                    // the tile reads as entered from below.
                    previousDirectionalIndex = _conveyorBeltPositions[conveyorBeltIndex - 1];

                    int portalOffsetX = Mathf.Abs(previousDirectionalIndex.x - currentDirectionalIndex.x);
                    int portalOffsetY = Mathf.Abs(previousDirectionalIndex.y - currentDirectionalIndex.y);

                    // This is a good time to check for a portal, and correct the index
                    if (portalOffsetX > 1 || portalOffsetY > 1 || (portalOffsetX > 0 && portalOffsetY > 0))
                    {
                        if (tileView.IsPortalExit)
                        {
                            // This path was an exit portal previously, so it needs to be above the tile
                            previousDirectionalIndex = new Vector2Int(currentDirectionalIndex.x, currentDirectionalIndex.y - 1);
                        }
                    }
                }
                // We're at the first position; if the last position is adjacent, the belt loops round from it.
                else 
                {
                    // This mirrors the end case: the first entry takes the last as its previous
                    // neighbour when they are adjacent. A one-entry belt gets itself as both
                    // neighbours, matches no branch below, and keeps Straight, Up, Up.
                    Vector2Int endOfArray = _conveyorBeltPositions[_conveyorBeltPositions.Count - 1];
                    int portalOffsetX = Mathf.Abs(endOfArray.x - currentDirectionalIndex.x);
                    int portalOffsetY = Mathf.Abs(endOfArray.y - currentDirectionalIndex.y);
                    if (portalOffsetX <= 1 && portalOffsetY <= 1)
                    {
                        previousDirectionalIndex = new Vector2Int(endOfArray.x, endOfArray.y);
                    }
                }

                // These defaults stay when no branch matches.
                TileView.ConveyorBeltType pathType = TileView.ConveyorBeltType.Straight;
                TileView.Orientation beforeTheTopOrientation = TileView.Orientation.Up;
                TileView.Orientation topOrientation = TileView.Orientation.Up;

                // Figure out whether it's a corner or straight, and the orientation
                if (previousDirectionalIndex.x != -1 && nextDirectionalIndex.x != -1)
                {
                    // Example: previous (3, 2), current (3, 3), next (4, 3) means entering moving
                    // +y (Up) and leaving moving +x (Right), which gives Corner with Up then
                    // Right.
                    if (previousDirectionalIndex.y < currentDirectionalIndex.y)
                    {
                        if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                        {
                            pathType = TileView.ConveyorBeltType.Straight;
                            beforeTheTopOrientation = TileView.Orientation.Up;
                            topOrientation = TileView.Orientation.Up;
                        }
                        else if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Up;
                            topOrientation = TileView.Orientation.Right;
                        }
                        else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Up;
                            topOrientation = TileView.Orientation.Left;
                        }
                    }
                    else if (previousDirectionalIndex.y > currentDirectionalIndex.y)
                    {
                        if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                        {
                            pathType = TileView.ConveyorBeltType.Straight;
                            beforeTheTopOrientation = TileView.Orientation.Down;
                            topOrientation = TileView.Orientation.Down;
                        }
                        else if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Down;
                            topOrientation = TileView.Orientation.Right;
                        }
                        else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Down;
                            topOrientation = TileView.Orientation.Left;
                        }
                    }
                    else if (previousDirectionalIndex.x < currentDirectionalIndex.x)
                    {
                        // Entering from the lower x means moving Right. The facing out of the tile
                        // follows the next cell: lower y gives Down, higher y gives Up, and higher
                        // x gives a Straight piece facing Right.
                        if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Right;
                            topOrientation = TileView.Orientation.Down;
                        }
                        else if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Right;
                            topOrientation = TileView.Orientation.Up;
                        }
                        else if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                        {
                            pathType = TileView.ConveyorBeltType.Straight;
                            beforeTheTopOrientation = TileView.Orientation.Right;
                            topOrientation = TileView.Orientation.Right;
                        }
                    }
                    else if (previousDirectionalIndex.x > currentDirectionalIndex.x)
                    {
                        if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Left;
                            topOrientation = TileView.Orientation.Down;
                        }
                        else if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                        {
                            pathType = TileView.ConveyorBeltType.Corner;
                            beforeTheTopOrientation = TileView.Orientation.Left;
                            topOrientation = TileView.Orientation.Up;
                        }
                        else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                        {
                            pathType = TileView.ConveyorBeltType.Straight;
                            beforeTheTopOrientation = TileView.Orientation.Left;
                            topOrientation = TileView.Orientation.Left;
                        }
                    }
                }
                else if (nextDirectionalIndex.x != -1) // This is the start of the path
                {
                    // The piece types are combined as bit flags, so a start piece is both Straight
                    // and Start. Its single facing is the direction toward the next cell, and both
                    // orientations take it.
                    pathType = TileView.ConveyorBeltType.Straight | TileView.ConveyorBeltType.Start;
                    if (nextDirectionalIndex.x > currentDirectionalIndex.x)
                    {
                        topOrientation = TileView.Orientation.Right;
                    }
                    else if (nextDirectionalIndex.x < currentDirectionalIndex.x)
                    {
                        topOrientation = TileView.Orientation.Left;
                    }
                    else if (nextDirectionalIndex.y > currentDirectionalIndex.y)
                    {
                        topOrientation = TileView.Orientation.Up;
                    }
                    else if (nextDirectionalIndex.y < currentDirectionalIndex.y)
                    {
                        topOrientation = TileView.Orientation.Down;
                    }
                    beforeTheTopOrientation = topOrientation;
                }
                else if (previousDirectionalIndex.x != -1) // This is the end of the path
                {
                    // An end piece is Straight and End. Its facing is the direction of travel in
                    // from the previous cell, for example Left when the previous cell has the
                    // higher x, and the top orientation copies it.
                    pathType = TileView.ConveyorBeltType.Straight | TileView.ConveyorBeltType.End;
                    if (previousDirectionalIndex.x > currentDirectionalIndex.x)
                    {
                        beforeTheTopOrientation = TileView.Orientation.Left;
                    }
                    else if (previousDirectionalIndex.x < currentDirectionalIndex.x)
                    {
                        beforeTheTopOrientation = TileView.Orientation.Right;
                    }
                    else if (previousDirectionalIndex.y > currentDirectionalIndex.y)
                    {
                        beforeTheTopOrientation = TileView.Orientation.Down;
                    }
                    else if (previousDirectionalIndex.y < currentDirectionalIndex.y)
                    {
                        beforeTheTopOrientation = TileView.Orientation.Up;
                    }
                    topOrientation = beforeTheTopOrientation;
                }
                // Each belt tile gets its piece type and its in and out facings set on its view.
                tileView.SetAsConveyorBelt(pathType, beforeTheTopOrientation, topOrientation);
            }
        }



        /// <summary>
        /// Zero means UpdateGemVisibility has not yet recorded the first camera span.
        /// </summary>
        private float _startingCameraHeight = 0.0f;

        /// <summary>
        /// Recorded by the constructor and put back by ResetForRetry.
        /// </summary>
        private Vector2Int _initialMaxVisibleBounds;

        /// <summary>
        /// The base handling always runs first. For a positive amount, the gem's world position
        /// goes through the game camera to screen space and then through the focused window camera
        /// back to world space, so the award starts at the gem's place in the window camera's
        /// world. Zero or negative amounts only call the callback. A positive amount needs a
        /// non-null gemView and both cameras.
        /// </summary>
        protected override void ShowCurrencyAward(int amount, Action completeCallback, GemView gemView)
        {
            base.ShowCurrencyAward(amount, completeCallback, gemView);

            if (amount > 0)
            {
                Vector3 gemPosition = gemView._GameObject.transform.position;

                Vector3 screenPosition = GameViewCamera.Instance.camera.WorldToScreenPoint(gemPosition);
                Vector3 worldPosition = WindowStackController.Instance._FocusedCamera.ScreenToWorldPoint(screenPosition);

                SoundManager.Instance.PlaySound(SoundManager.SoundType.ADD_JELLYBEANS);
                // The amount is added under the "level_winnings" tag and given the converted
                // position; the callback follows at once, without waiting for any award effect.
                PlayerData.Instance.Bank.SoftCurrency.Add(amount, "level_winnings", string.Empty, worldPosition);

                completeCallback();
            }
            else
            {
                completeCallback();
            }
        }

        public void CallCallbackAfterDelay(float delay, Action callback)
        {
            // The callback runs only if the root's component is still alive when the delay ends.
            // WaitForSeconds counts scaled game time.
            _animatedBoardViewComponent.StartCoroutine(CallCallbackAfterDelayInt(delay, callback));
        }

        IEnumerator CallCallbackAfterDelayInt(float delay, Action callback)
        {
            yield return new WaitForSeconds(delay);
            callback();
        }

        /// <summary>
        /// Dirt gems draw fringes on their edges that border non-dirt cells. When a dirt gem is
        /// removed, each dirt neighbour gets a fringe on its side facing the now empty cell; for
        /// example, the neighbour above gets a South fringe. When a dirt gem changes, it gets a
        /// fringe on every side whose neighbour is not dirt. Fringes are only ever added here.
        /// </summary>
        protected override void ProcessGemChangedEvent(GemInfo gemInfo, bool removed)
        {
            if (removed)
            {
                // Fringes
                if (gemInfo.GemTypeUp.IsDirt() && gemInfo.Type.IsDirt())
                {
                    // The neighbour's view is looked up by its GemRef, so every dirt neighbour
                    // named in the event must have a mapped view.
                    _modelToViewGemMapping[gemInfo.GemRefUp].SetHasSouthFringe();
                }

                if (gemInfo.GemTypeDown.IsDirt() && gemInfo.Type.IsDirt())
                {
                    _modelToViewGemMapping[gemInfo.GemRefDown].SetHasNorthFringe();
                }

                if (gemInfo.GemTypeRight.IsDirt() && gemInfo.Type.IsDirt())
                {
                    _modelToViewGemMapping[gemInfo.GemRefRight].SetHasWestFringe();
                }

                if (gemInfo.GemTypeLeft.IsDirt() && gemInfo.Type.IsDirt())
                {
                    _modelToViewGemMapping[gemInfo.GemRefLeft].SetHasEastFringe();
                }
            }
            else
            {
                // Only changed gems that are themselves dirt get fringes; other gem types are left
                // alone here.
                if (gemInfo.Type.IsDirt())
                {
                    if (!gemInfo.GemTypeUp.IsDirt())
                    {
                        _modelToViewGemMapping[gemInfo.GemRef].SetHasNorthFringe();
                    }

                    if (!gemInfo.GemTypeDown.IsDirt())
                    {
                        _modelToViewGemMapping[gemInfo.GemRef].SetHasSouthFringe();
                    }

                    if (!gemInfo.GemTypeLeft.IsDirt())
                    {
                        _modelToViewGemMapping[gemInfo.GemRef].SetHasWestFringe();
                    }

                    if (!gemInfo.GemTypeRight.IsDirt())
                    {
                        _modelToViewGemMapping[gemInfo.GemRef].SetHasEastFringe();
                    }
                }
            }
        }

        /// <summary>
        /// The new view is built at the pixel position of gemPosition, with the current mask and
        /// the shared desaturation, and then registered in both the map and the list. The portal
        /// and belt handlers pass removeOldReferencesFirst as true, because the original view is
        /// still mapped under the same GemRef when the copy is made. That original stays in
        /// _gemViews until its own removal.
        /// </summary>
        public override GemView CreateGemViewForGem(GemInfo gemInfo, Vector2Int gemPosition, bool removeOldReferencesFirst = false)
        {
            GemView gemView = new GemView(this, gemInfo,
                GetPixelPositionForGridPosition(gemPosition),
                _GemRoot, _boardClipping.ClippingMask, _desaturation, _gameObjectPoolContainer);

            if (removeOldReferencesFirst && _modelToViewGemMapping.ContainsKey(gemInfo.GemRef))
            {
                _modelToViewGemMapping.Remove(gemInfo.GemRef);
            }

            // The mask is set again after construction, as DoBoardClipUpdate does for views that
            // already exist.
            gemView.SetClippingMask(_boardClipping.ClippingMask);
            _modelToViewGemMapping.Add(gemInfo.GemRef, gemView);
            _gemViews.Add(gemView);
            return gemView;
        }

        /// <summary>
        /// Unlike RemoveGemView, this leaves the map alone: by the time the old view arrives, the
        /// copy has taken over its GemRef key, and removing by that key would drop the copy.
        /// </summary>
        private void RemoveOldTeleportedGemView(GemView gemView)
        {
            Go.killAllTweensWithTarget(gemView);

            _gemViews.Remove(gemView);
            DisposeOfAnimatedGemView(gemView);
        }

        private void RemoveGemView(GemView gemView)
        {
            // Here the GemRef entry is removed too, so this path is for views that no copy has
            // replaced.
            Go.killAllTweensWithTarget(gemView);

            _gemViews.Remove(gemView);
            DisposeOfAnimatedGemView(gemView);

            _modelToViewGemMapping.Remove(gemView.GemInfo.GemRef);
        }

        public override void RemoveGem(GemRef gemRef)
        {
            // The view is looked up by ref before the map entry is removed.
            // DisposeOfAnimatedGemView ignores a null view.
            GemView gemView = GetGemViewForGem(gemRef);
            _gemViews.Remove(gemView);
            DisposeOfAnimatedGemView(gemView);

            _modelToViewGemMapping.Remove(gemRef);
        }

        private void DisposeOfAnimatedGemView(GemView gemView)
        {
            if (gemView != null)
            {
                // The view is told it has left the board first, then its resources are released.
                gemView.RemovedFromBoard();
                gemView.Dispose();
            }
        }

        /// <summary>
        /// Wipe out the board everything.
        /// </summary>
        private void ClearBoard()
        {
            // Properly dispose the current tiles
            foreach (KeyValuePair<TileRef, TileView> pair in _modelToViewTileMapping)
            {
                TileView tileView = pair.Value;
                if (tileView != null)
                {
                    tileView.Dispose();
                }
            }

            // Properly dispose the current gems
            foreach (KeyValuePair<GemRef, GemView> pair in _modelToViewGemMapping)
            {
                // Each mapped gem view is disposed and also taken out of the _gemViews list; views
                // only in the list stay there.
                GemView gemView = pair.Value;
                if (gemView != null)
                {
                    gemView.Dispose();
                    gemView.RemovedFromBoard();
                }
                _gemViews.Remove(gemView);
            }

            // Both maps are emptied after the loops. The _tileViews and _tileRef grids keep their
            // last entries until ProcessTilesCreatedEvent overwrites them.
            _modelToViewTileMapping.Clear();
            _modelToViewGemMapping.Clear();
        }

        protected override void ProcessClearBoardEvent(ClearBoardEvent clearBoardEvent, Action completeCallback)
        {
            ClearBoard();
            // The board is wiped at once, with no animation, and the callback follows.
            completeCallback();
        }

        public override void ProcessScoreChangedEvent(ScoreChangedEvent scoreChangedEvent)
        {
        }

        /// <summary>
        /// A gem passing through a portal uses two views. The original slides linearly one step
        /// past the entrance and removes itself on arrival. A copy is made at the exit, snapped one
        /// step before it, then moved into the exit cell. Only the copy's arrival completes the
        /// event. For example, with direction (0, 1), entrance (3, 7) and exit (5, 0), the original
        /// slides to (3, 8) while the copy goes from (5, -1) to (5, 0).
        /// </summary>
        public override void ProcessGemWentThroughPortalEvent(GemWentThroughPortalEvent portalEvent, Action completeCallback)
        {
            Vector2Int direction = portalEvent.Direction;

            GemView gemGoingThroughPortalView = GetGemViewForGem(portalEvent.GemInfo.GemRef);
            Vector2 portalEntrancePosInPixels = GetPixelPositionForGridPosition(portalEvent.PortalEntrancePosition + direction);

            // The copy takes over the GemRef key at once, so later lookups by this gem find the
            // copy.
            GemView gemGoingThroughPortalCopyView = CreateGemViewForGem(portalEvent.GemInfo, portalEvent.PortalExitPosition , true);
            gemGoingThroughPortalView.MoveToPosition(portalEntrancePosInPixels, delegate
            {
                RemoveOldTeleportedGemView(gemGoingThroughPortalView);
            }, GoEaseType.Linear);
           
            gemGoingThroughPortalCopyView.MoveDirectlyToPosition(GetPixelPositionForGridPosition(portalEvent.PortalExitPosition - direction));

            // The way the copy enters depends on the cause: gravity boosts fall into the exit, and
            // everything else moves there linearly.
            Vector2 portalExitPosInPixels = GetPixelPositionForGridPosition(portalEvent.PortalExitPosition);

            // Check the cause of the portal and move the gem to its final position
            if (portalEvent.CauseOfPortal == GemTeleport.PortalCause.GravityBoost)
            {
                // in case of gravity, given gems are so fast at moving they really can 'fall'
                gemGoingThroughPortalCopyView.FallToPosition(portalExitPosInPixels, completeCallback);
            }
            else
            {
                gemGoingThroughPortalCopyView.MoveToPosition(portalExitPosInPixels, completeCallback, GoEaseType.Linear);
            }
        }

        /// <summary>
        /// This uses the same two-view handoff as the portal handler, from one step past the belt
        /// end to the belt start. The copy is made at EndPosition, snapped one step before it, and
        /// always moved linearly; its arrival completes the event.
        /// </summary>
        public override void ProcessGemJumpedToConveyorBeltStartEvent(GemJumpedToConveyorBeltStartEvent conveyorBeltEvent, Action completeCallback)
        {
            Vector2Int direction = conveyorBeltEvent.Direction;

            GemView gemJumpingToConveyorBeltStartView = GetGemViewForGem(conveyorBeltEvent.GemInfo.GemRef);
            Vector2 beltStartPosInPixels = GetPixelPositionForGridPosition(conveyorBeltEvent.StartPosition + direction);

            GemView gemJumpingToConveyorBeltStartCopyView = CreateGemViewForGem(conveyorBeltEvent.GemInfo, conveyorBeltEvent.EndPosition , true);
            gemJumpingToConveyorBeltStartView.MoveToPosition(beltStartPosInPixels, delegate
            {
                RemoveOldTeleportedGemView(gemJumpingToConveyorBeltStartView);
            }, GoEaseType.Linear);

            gemJumpingToConveyorBeltStartCopyView.MoveDirectlyToPosition(GetPixelPositionForGridPosition(conveyorBeltEvent.EndPosition - direction));

            Vector2 endPosInPixels = GetPixelPositionForGridPosition(conveyorBeltEvent.EndPosition);
            gemJumpingToConveyorBeltStartCopyView.MoveToPosition(endPosInPixels, completeCallback, GoEaseType.Linear);
        }

        /// <summary>
        /// The boost visual that started most recently. Each boost's cleanup callback clears this
        /// only if it still points at that boost, so an older boost finishing does not drop a newer
        /// one. ResetForRetry stops and destroys whatever it points at.
        /// </summary>
        BoostVisual _currentVisualBoost;

        /// <summary>
        /// Hammer boost!
        /// </summary>
        protected override void ProcessHammerBoost(GemRemovedEvent gemRemovedEvent, Action completeCallback)
        {
            // The hammer visual is made under GemRoot on its layer and played at the removed gem's
            // cell. The event completes when the visual calls its first callback, and the visual's
            // object is destroyed in the second.
            SoundManager.Instance.PlaySound(SoundManager.SoundType.HAMMER_BOOST_USE);
            GemView gemView = GetGemViewForGem(gemRemovedEvent.RemovedGemInfo.GemRef);

            GameObject hammerBoostGameObject = (GameObject)UnityEngine.Object.Instantiate(GameViewRoot.Instance._HammerBoostPrefab);
            hammerBoostGameObject.transform.SetParentMaintainingTransform(_GemRoot.transform);
            hammerBoostGameObject.SetLayerRecursively(_GemRoot.layer);
            
            HammerBoostVisual hammerBoostVisual = hammerBoostGameObject.GetComponent<HammerBoostVisual>();
            _currentVisualBoost = hammerBoostVisual;
            hammerBoostVisual.Type = HammerBoostVisual.VisualType.DestroyGem;
            hammerBoostVisual.PlayAction(
                (obj) =>
                {
                    completeCallback();
                },
                (obj) =>
                {
                    if (_currentVisualBoost == obj)
                    {
                        _currentVisualBoost = null;
                    }
                    UnityEngine.Object.Destroy(obj.gameObject);
                },
                this,
                gemView.ModelPosition);

            // The fringe update runs right after the visual starts, not when it ends, so the
            // neighbours' fringes show while the hammer animates.
            ProcessGemChangedEvent(gemRemovedEvent.RemovedGemInfo, true);
        }

        /// <summary>
        /// This is the damaged-gem case: the visual is told the gem's new type, and no fringes
        /// change.
        /// </summary>
        protected override void ProcessHammerBoost(GemDamagedEvent gemDamagedEvent, Action completeCallback)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundType.HAMMER_BOOST_USE);
            GemView gemView = GetGemViewForGem(gemDamagedEvent.DamagedGemInfo.GemRef);

            GameObject hammerBoostGameObject = (GameObject)UnityEngine.Object.Instantiate(GameViewRoot.Instance._HammerBoostPrefab);
            hammerBoostGameObject.transform.SetParentMaintainingTransform(_GemRoot.transform);
            hammerBoostGameObject.SetLayerRecursively(_GemRoot.layer);

            HammerBoostVisual hammerBoostVisual = hammerBoostGameObject.GetComponent<HammerBoostVisual>();
            _currentVisualBoost = hammerBoostVisual;
            hammerBoostVisual.Type = HammerBoostVisual.VisualType.ChangeGemType;
            hammerBoostVisual.NewGemType = gemDamagedEvent.DamagedGemInfo.Type;
            hammerBoostVisual.PlayAction(
                (obj) =>
                {
                    completeCallback();
                },
                (obj) =>
                {
                    if (_currentVisualBoost == obj)
                    {
                        _currentVisualBoost = null;
                    }
                    UnityEngine.Object.Destroy(obj.gameObject);
                },
                this,
                gemView.ModelPosition);
        }

        /// <summary>
        /// This is the tile case: the position comes from the tile view, and the visual is told the
        /// tile's new type.
        /// </summary>
        protected override void ProcessHammerBoost(TileTypeChangedEvent tileTypeChangedEvent, Action completeCallback)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundType.HAMMER_BOOST_USE);
            TileView tileView = GetTileViewForTile(tileTypeChangedEvent.TileInfo.TileRef);

            GameObject hammerBoostGameObject = (GameObject)UnityEngine.Object.Instantiate(GameViewRoot.Instance._HammerBoostPrefab);
            hammerBoostGameObject.transform.SetParentMaintainingTransform(_GemRoot.transform);
            hammerBoostGameObject.SetLayerRecursively(_GemRoot.layer);

            HammerBoostVisual hammerBoostVisual = hammerBoostGameObject.GetComponent<HammerBoostVisual>();
            _currentVisualBoost = hammerBoostVisual;
            hammerBoostVisual.Type = HammerBoostVisual.VisualType.ChangeTileType;
            hammerBoostVisual.NewTileType = tileTypeChangedEvent.TileInfo.Type;
            hammerBoostVisual.PlayAction(
                (obj) =>
                {
                    completeCallback();
                },
                (obj) =>
                {
                    if (_currentVisualBoost == obj)
                    {
                        _currentVisualBoost = null;
                    }
                    UnityEngine.Object.Destroy(obj.gameObject);
                },
                this,
                tileView.ModelPosition);
        }

        /// <summary>
        /// There are four paths, tried in order. A shuffle boost with a prefab plays the boost
        /// visual and completes through ReshuffleComplete without the base handling. With no
        /// GameVisuals, the base handling runs at once. An animated reshuffle shows the message,
        /// then the owl dip, then the base handling. Any other reshuffle goes straight to the base.
        /// </summary>
        protected override void ProcessBoardReshuffledEvent(BoardReshuffledEvent boardReshuffledEvent, Action completeCallback)
        {
            if (boardReshuffledEvent.ShuffleReason == BoardReshuffledEvent.ReasonForReshuffle.SHUFFLE_BOOST &&
                GameViewRoot.Instance != null && GameViewRoot.Instance._ReShuffleBoostPrefab != null)
            {
                GameObject shuffleBoostGameObj = (GameObject)UnityEngine.Object.Instantiate(GameViewRoot.Instance._ReShuffleBoostPrefab);
                // The shuffle visual only takes GemRoot's layer; unlike the hammer and teleport
                // visuals, it is not parented under GemRoot.
                shuffleBoostGameObj.SetLayerRecursively(_GemRoot.layer);

                ReshuffleBoostVisual reshuffleBoostVisual = shuffleBoostGameObj.GetComponent<ReshuffleBoostVisual>();
                _currentVisualBoost = reshuffleBoostVisual;
                reshuffleBoostVisual.PlayAction(
                    (obj) =>
                    {
                        ReshuffleComplete(completeCallback);
                    },
                    (obj) =>
                    {
                        if (obj == _currentVisualBoost)
                        {
                            _currentVisualBoost = null;
                        }
                        UnityEngine.Object.Destroy(obj.gameObject);
                    },
                    boardReshuffledEvent,
                    this);

                SoundManager.Instance.PlaySound(SoundManager.SoundType.SHUFFLE_BOOST_USE);
            }
            else if (GameVisuals.Instance == null)
            {
                OnOwlDipAnimationComplete(boardReshuffledEvent, completeCallback);
            }
            else if (boardReshuffledEvent.AnimateReshuffle)
            {
                GameVisuals.Instance._GameHUD.ShowReshuffleMessage(
                    delegate
                    {
                        ReshuffleMessageDisplayed(boardReshuffledEvent, completeCallback);
                    });
            }
            else
            {
                base.ProcessBoardReshuffledEvent(boardReshuffledEvent, completeCallback);
            }
        }

        protected override void ProcessLockedTileUpdateEvent(LockedTileUpdateEvent lockedTileUpdateEvent, Action completeCallback)
        {
            // Glump spawner locks show on the tile at the event's position, and every other lock
            // shows on the gem there. In both cases a particle effect plays now and the rebuild
            // follows 0.4 seconds later in a coroutine. The callback is called right away, before
            // the delayed rebuild has run.
            if (lockedTileUpdateEvent.SpawnerType == LockedTileUpdateEvent.Spawner.GLUMP_SPAWNER)
            {
                TileView tileView = GetTileViewForPosition(lockedTileUpdateEvent.GemPosition);
                tileView.VisualiseTileParticleRebuild(lockedTileUpdateEvent.LockCount);
                _animatedBoardViewComponent.StartCoroutine(ChangeLockedTile(tileView, lockedTileUpdateEvent.LockCount));
            }
            else
            {
                GemView gemView = GetGemViewAtGridPosition(lockedTileUpdateEvent.GemPosition);
                gemView.VisualiseGemParticleRebuild(lockedTileUpdateEvent.LockCount);
                _animatedBoardViewComponent.StartCoroutine(ChangeLockedGem(gemView, lockedTileUpdateEvent.LockCount));
            }
            completeCallback();
        }

        IEnumerator ChangeLockedTile(TileView tileView, int lockCount)
        {
            yield return new WaitForSeconds(0.4f); //Hacky, but the delays make this nicer.
            // This runs 0.4 seconds after the tile's particle effect, if the root's component is
            // still alive.
            tileView.VisualiseTileRebuild(lockCount);
        }

        IEnumerator ChangeLockedGem(GemView gemView, int lockCount)
        {
            yield return new WaitForSeconds(0.4f); //Hacky, but the delays make this nicer.
            gemView.VisualiseGemRebuild(lockCount);
        }

        void ReshuffleMessageDisplayed(BoardReshuffledEvent boardReshuffledEvent, Action completeCallback)
        {
            // This is the second stage of the animated reshuffle: after the message, the owl dip
            // plays, and only when it finishes does the base handling run.
            GameVisuals.Instance._GameHUD.ShowOwlDipAnimation(() =>
            {
                OnOwlDipAnimationComplete(boardReshuffledEvent, completeCallback);
            });
        }
        void OnOwlDipAnimationComplete(BoardReshuffledEvent boardReshuffledEvent, Action completeCallback)
        {
            base.ProcessBoardReshuffledEvent(boardReshuffledEvent, completeCallback);
        }

        void ReshuffleComplete(Action completeCallback)
        {
            completeCallback();
        }

        protected override void ProcessGlumpEventHolder(GlumpGemEventHolder glumpEventHolder)
        {
            // A moved glump gets an animation component on its gem's GameObject, which drives the
            // rest through the holder. A removed glump only has its gem marked ReadyToDestroy, and
            // the holder's removed action is called at once.
            if (glumpEventHolder.MovedEvent != null)
            {
                GemView gemView = GetGemViewForGem(glumpEventHolder.MovedEvent.Gem);

                GlumpGemAnimation component = gemView._GameObject.AddComponent<GlumpGemAnimation>();
                component.start(glumpEventHolder, this);
            }
            else
            {
                var gemToDestroy = GetGemViewForGem(glumpEventHolder.RemovedEvent.RemovedGemInfo.GemRef);
                gemToDestroy.ReadyToDestroy = true;
                glumpEventHolder.RemovedCompleteAction();
            }
        }
        protected override void ProcessSpecialGemEventHolder(SpecialGemEventHolder specialGemEventHolder)
        {
            // A NUKE uses a prefab, and a SUPER_NUKE uses a new empty object with its component
            // added. Each animation gets a callback that destroys its own object. Any other type
            // logs an error and creates nothing.
            if (specialGemEventHolder.MainRemovedEvent.RemovedGemInfo.Type == GemType.NUKE)
            {
                var nukeJellyPrefab = GameViewRoot.Instance._NukeJellyPrefab;
                GameObject nukeJellyAnimationGO = (GameObject)UnityEngine.Object.Instantiate(nukeJellyPrefab);
                nukeJellyAnimationGO.transform.SetParentMaintainingTransform(_GemRoot.transform);
                nukeJellyAnimationGO.SetLayerRecursively(_GemRoot.layer);
                NukeJellyAnimation nukeJellyAnimation = nukeJellyAnimationGO.GetComponent<NukeJellyAnimation>();
                nukeJellyAnimation.Setup(specialGemEventHolder, this, () => { UnityEngine.Object.Destroy(nukeJellyAnimationGO); });
            }
            else if (specialGemEventHolder.MainRemovedEvent.RemovedGemInfo.Type == GemType.SUPER_NUKE)
            {
                GameObject superNukeJellyAnimationGO = new GameObject("superNukeJellyAnimationGO");
                superNukeJellyAnimationGO.transform.SetParentMaintainingTransform(_GemRoot.transform);
                superNukeJellyAnimationGO.SetLayerRecursively(_GemRoot.layer);
                SuperNukeJellyAnimation superNukeJellyAnimation = superNukeJellyAnimationGO.AddComponent<SuperNukeJellyAnimation>();
                superNukeJellyAnimation.Setup(specialGemEventHolder, this, () => { UnityEngine.Object.Destroy(superNukeJellyAnimationGO); });
            }
            else
            {
                Debug.LogError("Invalid gem type for special gem holder!");
            }
        }

        /// <summary>
        /// On first use, the shield border prefab is loaded and instantiated. Its inner border gets
        /// the same 180 by 180 flip as the background, it is parented under the root, shaped from
        /// the solid-tile set, pushed 3 units in world z, and shown.
        /// </summary>
        protected override void ProcessShieldAppliedEvent(ApplyShieldBoostEvent boardChangedEvent,
            Action completeCallback)
        {
            // Only one shield border object is kept. If it already exists, it is shown again and
            // the event completes without building another.
            if (_shieldBorderParent != null)
            {
                _shieldBorderParent.Show();
                completeCallback();
                return;
            }

            GameObject shieldBorderParentObj =
                SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(
                    string.Format("{0}:{1}", "GameAssets", "prefabs/BossShieldBorderParent"));

            GameObject shieldBorderParent = (GameObject)UnityEngine.Object.Instantiate(shieldBorderParentObj);
            _shieldBorderParent = shieldBorderParent.GetComponent<ShieldBorderParent>();
            _shieldBorderParent._ShieldBorder.transform.Rotate(Vector3.up, 180.0f);
            _shieldBorderParent._ShieldBorder.transform.Rotate(Vector3.forward, 180.0f);
            shieldBorderParent.transform.SetParentMaintainingTransform(_GameObject.transform);

            // This uses the same Normal and TreeHouse cell set as the background, so the shield
            // follows the board outline as it is when the shield is first applied.
            AddBorderToGameObject(_shieldBorderParent._ShieldBorder.gameObject, null);
            shieldBorderParent.transform.position = shieldBorderParent.transform.position + new Vector3(0, 0, 3.0f);
            _shieldBorderParent.Show();
            completeCallback();
        }

        protected override void ProcessShieldRemovedEvent(RemoveShieldBoostEvent boardChangedEvent,
            Action completeCallback)
        {
            // With a shield present, completion waits for its hide animation; with none, the event
            // completes at once.
            if (_shieldBorderParent != null)
            {
                _shieldBorderParent.Hide(() =>
                {
                    completeCallback();
                });
            }
            else
            {
                completeCallback();
            }
        }

        protected override void ProcessBoardReshuffledFailedEvent(BoardReshuffleFailedEvent boardReshuffleFailedEvent, Action completeCallback)
        {
            // Unlike the reshuffle handler, this does not check GameVisuals for null, so it needs
            // the HUD present. The base handling runs only after the failure message has been
            // shown.
            GameVisuals.Instance._GameHUD.ShowReshuffleFailureMessage(() => ReshuffleFailureMessageDisplayed(boardReshuffleFailedEvent, completeCallback));
        }

        void ReshuffleFailureMessageDisplayed(BoardReshuffleFailedEvent boardReshuffleFailedEvent, Action completeCallback)
        {
            base.ProcessBoardReshuffledFailedEvent(boardReshuffleFailedEvent, completeCallback);
        }

        protected override void ProcessTeleportActivated(GemSwapEvent gemSwapEvent, Action swapCompletedCallback)
        {
            // The teleport visual is parented and layered like the hammer visual. Swap completion
            // goes through TeleportSwapComplete when the visual calls its first callback.
            SoundManager.Instance.PlaySound(SoundManager.SoundType.TELEPORT_BOOST_USE);

            GameObject teleportBoostGameObject = (GameObject)UnityEngine.Object.Instantiate(GameViewRoot.Instance._TeleportBoostPrefab);
            teleportBoostGameObject.transform.SetParentMaintainingTransform(_GemRoot.transform);
            teleportBoostGameObject.SetLayerRecursively(_GemRoot.layer);
            TeleportBoostVisual teleportBoostVisual = teleportBoostGameObject.GetComponent<TeleportBoostVisual>();
            _currentVisualBoost = teleportBoostVisual;
            teleportBoostVisual.PlayAction((obj) =>
            {
                TeleportSwapComplete(swapCompletedCallback);
            }, (obj) =>
            {
                if (obj == _currentVisualBoost)
                {
                    _currentVisualBoost = null;
                }
                UnityEngine.Object.Destroy(obj.gameObject);
            }, gemSwapEvent, this);
        }

        void TeleportSwapComplete(Action swapCompletedCallback)
        {
            swapCompletedCallback();
        }
        void LockTileComplete(Action lockTileCompleteCallback)
        {
            lockTileCompleteCallback();
        }

        protected override void ProcessGemWillSwapEvent(GemWillSwapEvent gemWillSwapEvent, Action completeCallback)
        {
            // The hand plays only for an AI player and only when the hand exists; otherwise the
            // swap goes ahead at once.
            if (!Match3Controller.IsAIPlayer(_currentPlayer) || _bossHand == null)
            {
                completeCallback();
                return;
            }

            Vector3 handStartPos = GameViewRoot.Instance._BossHandStartPosition.position;
            Vector3 targetPos = GetGemViewAtGridPosition(gemWillSwapEvent.StartingPosition).GetPosition();
            // Both points take the hand's current local z, so the hand keeps its depth while
            // moving from the start marker to the gem. The completion callback is given to the
            // hand, so the swap waits until the hand arrives.
            handStartPos.z = _bossHand.transform.localPosition.z;
            targetPos.z = _bossHand.transform.localPosition.z;

            SoundManager.Instance.PlaySound(SoundManager.SoundType.BOSS_HOODOO);
            _bossHand.MoveBeforeSwap(handStartPos, targetPos, completeCallback);
        }

        protected override void ProcessGlumpSpawnerChangedEvent(GlumpSpawnerChangedEvent glumpSpawnerChangedEvent, Action completeCallback)
        {
            // The spawner tile plays its open or close transition, and the event completes without
            // waiting for it.
            TileView tileView = GetTileViewForTile(glumpSpawnerChangedEvent.GlumpSpawnerTile);
            tileView.PlayGlumpSpawnTransition(glumpSpawnerChangedEvent.Open);
            completeCallback();
        }

        protected override void ProcessShieldDeflectEvent(ShieldDeflectEvent shieldDeflectEvent, Action completeCallback)
        {
            Action callback = completeCallback;
            // When the deflect brings lives to zero, the callback is wrapped: after the base
            // handling, the shield hides and only then does the original callback run. For
            // example, NewLives 0 leads to the base handling, then Hide, then completeCallback.
            // This needs _shieldBorderParent to exist when lives reach zero.
            if (shieldDeflectEvent.NewLives == 0)
            {
                callback = delegate ()
                {
                    _shieldBorderParent.Hide(() => { completeCallback(); });
                };
            }
            base.ProcessShieldDeflectEvent(shieldDeflectEvent, callback);
        }

        protected override void ProcessGemSwapEvent(GemSwapEvent gemSwapEvent, Action swapCompletedCallback)
        {
            // The base swap always runs and owns the completion callback. The hand animation below
            // runs alongside it and never holds the callback.
            base.ProcessGemSwapEvent(gemSwapEvent, swapCompletedCallback);

            if (!Match3Controller.IsAIPlayer(_currentPlayer) || _bossHand == null)
            {
                return;
            }

            Vector3 startPosition = GetTileViewForTile(gemSwapEvent.MainGemTile).GetPosition();
            Vector3 endingPosition = GetTileViewForTile(gemSwapEvent.SecondaryGemTile).GetPosition();
            startPosition.z = _bossHand.transform.localPosition.z;
            endingPosition.z = _bossHand.transform.localPosition.z;

            // The hand swaps between the two tile positions and then leaves from the ending
            // position toward the end marker.
            _bossHand.DoSwap(startPosition, endingPosition, () => { BossHandMoveToEnd(endingPosition); });
        }

        void BossHandMoveToEnd(Vector3 startPosition)
        {
            Vector3 endPos = GameViewRoot.Instance._BossHandEndPosition.position;
            endPos.z = _bossHand.transform.localPosition.z;
            // The hand's current local z again keeps it at its depth while it moves to the end
            // marker.
            _bossHand.MoveAfterSwap(startPosition, endPos);
        }

        protected override Vector2 GetPosition()
        {
            if (_GameObject != null)
            {
                // Returns the root's local x and y; without a root it returns zero.
                return new Vector2(_GameObject.transform.localPosition.x, _GameObject.transform.localPosition.y);
            }

            return Vector2.zero;
        }

        /// <summary>
        /// This centers the board in a visually centred way
        /// </summary>
        private void CenterBoard()
        {
            // The root is first reset to the world origin. Then the target screen box is worked
            // out: it starts at x = screenWidth × (1 − width share) and y = screenHeight × height
            // share, and is as large as those shares of the screen. The board's projected size is
            // centred in that box, and the result is converted back to world space as
            // _centeredPosition. Update then adds the offsets to it every frame.
            if (_GameObject != null && GameViewCamera.Instance != null)
            {
                _GameObject.transform.position = Vector3.zero;

                Size2DInt screenSize = SelfInstantiatingSingleton<DeviceManager>.Instance.GetScreenSize();
                float screenWidth = screenSize.width;
                float screenHeight = screenSize.height;

                Debug.Log("ABV: DeviceManager.Instance.ScaleToFixedDimension: " +
                    SelfInstantiatingSingleton<DeviceManager>.Instance.ScaleToFixedDimension);
                Debug.Log("ABV: DeviceManager.Instance.DeviceScreenResolution: " +
                    SelfInstantiatingSingleton<DeviceManager>.Instance.DeviceScreenResolution);

                float boardHeightPercentageOfScreenHeight = _levelMode == LevelDescription.LevelModeType.Dig
                    ? Defines.BOARD_HEIGHT_PERCENTAGE_OF_SCREEN_HEIGHT_DIG
                    : Defines.BOARD_HEIGHT_PERCENTAGE_OF_SCREEN_HEIGHT_NORMAL;
                Debug.Log("ABV: boardHeightPercentageOfScreenHeight: " + boardHeightPercentageOfScreenHeight);
                Debug.Log("ABV: screenWidth: " + screenWidth);
                Debug.Log("ABV: screenHeight: " + screenHeight);

                // Get our desired screen space position in pixels by looking at the desired dimensions of target screen space
                float boardOriginX = screenWidth*(1f - Match3.Defines.BOARD_WIDTH_PERCENTAGE_OF_SCREEN_WIDTH);
                // This simplifies to screenHeight × share. For example, if the screen were 1024 by
                // 768 with a width share of 0.75 and a height share of 0.8, the origin would be
                // (256, 614.4).
                float boardOriginY = screenHeight - screenHeight*(1 - boardHeightPercentageOfScreenHeight);

                // Get our location so we can calculate our world position easily
                Vector3 boardPosition = _GameObject.transform.position;
                // The −4 and +4 cancel, leaving root + MinX − 4 (and + MinY − 4 for y). This is
                // the board's minimum corner while the root sits at the origin.
                boardPosition.x = boardPosition.x - 4f + 4f - (4 - MinX);
                boardPosition.y = boardPosition.y - 4f + 4f - (4 - MinY);

                // Get our screenpos
                Vector3 boardPositionMaximum = boardPosition;
                // The opposite corner is the minimum corner plus the actual width and height.
                boardPositionMaximum.x += _actualWidth;
                boardPositionMaximum.y += _actualHeight;

                Vector3 currentBoardPositionInScreenSpace =
                    GameViewCamera.Instance.camera.WorldToScreenPoint(_GameObject.transform.position);
                Vector3 originalBoardPositionInScreenSpace = GameViewCamera.Instance.camera.WorldToScreenPoint(boardPosition);
                Vector3 maximumBoardPositionInScreenSpace =
                    GameViewCamera.Instance.camera.WorldToScreenPoint(boardPositionMaximum);
                // Projecting both corners through the game camera gives the board's size in
                // pixels.
                Vector3 boardSizeInScreenSpace = maximumBoardPositionInScreenSpace - originalBoardPositionInScreenSpace;

                // Calculate our new screen position
                Vector3 newScreenSpacePosition = new Vector3(boardOriginX, boardOriginY, 0);
                // x moves right and y moves down from the box origin, by the root-to-corner offset
                // and then by half the space the board leaves unused in the box. For example, a
                // 600 pixel board in a 768 pixel wide box adds 84 to x.
                newScreenSpacePosition.x += currentBoardPositionInScreenSpace.x - originalBoardPositionInScreenSpace.x;
                newScreenSpacePosition.y -= currentBoardPositionInScreenSpace.y - originalBoardPositionInScreenSpace.y;
                newScreenSpacePosition.x += (screenWidth*Defines.BOARD_WIDTH_PERCENTAGE_OF_SCREEN_WIDTH -
                    boardSizeInScreenSpace.x)/2f;
                newScreenSpacePosition.y -= (screenHeight*boardHeightPercentageOfScreenHeight -
                    boardSizeInScreenSpace.y)/2f;

                Debug.Log("ABV: boardOriginInScreenSpace: " + currentBoardPositionInScreenSpace.x + "  " +
                    currentBoardPositionInScreenSpace.y + "  " + currentBoardPositionInScreenSpace.z);
                Debug.Log("ABV: boardSizeInScreenSpace: " + boardSizeInScreenSpace.x + "  " + boardSizeInScreenSpace.y +
                    "  " + boardSizeInScreenSpace.z);
                Debug.Log("ABV: newScreenSpacePosition: " + newScreenSpacePosition.x + "  " + newScreenSpacePosition.y +
                    "  " + newScreenSpacePosition.z);

                _GameObject.transform.position = GameViewCamera.Instance.camera.ScreenToWorldPoint(newScreenSpacePosition);

                // z is set to zero here; Update also places the root at z = 0.
                _centeredPosition = new Vector3(_GameObject.transform.position.x, _GameObject.transform.position.y, 0.0f);

                Debug.Log("ABV: _centeredPosition: " + _centeredPosition.x + "  " + _centeredPosition.y + "  " +
                    _centeredPosition.z);
            }
        }

        /// <summary>
        /// Takes a position in world space and returns the grid position under it
        /// </summary>
        /// <param name="worldSpacePosition"></param>
        /// <returns></returns>
        public override Vector2Int GetModelPositionFromWorldPosition(Vector3 worldSpacePosition)
        {
            // The cell is found by measuring the point from _centeredPosition with the offsets,
            // flipping y so rows grow downward, adding 4 on each axis, and truncating to int. With
            // 10 rows, extraVertical is (10 − 8) / 2 + 0.5 = 1.5, minus 0.5 for an even count,
            // giving 1.0. With 9 rows, the integer division gives 0, so it stays 0.5.
            float extraVertical = 0.0f;

            if (_gridSize.height > 8)
            {
                extraVertical = (_gridSize.height - 8) / 2 + 0.5f;
            }

            if (_gridSize.height > 8 && _gridSize.height % 2 != 1)
            {
                extraVertical -= 0.5f;
            }

            Vector3 xyPositionOfGrid = new Vector3(worldSpacePosition.x - _centeredPosition.x + xOffset,
                _centeredPosition.y + yOffset + extraVertical - worldSpacePosition.y, 0);
            Vector3 gridPositionCorrection = new Vector3(4f, 4f);
            Vector3 gridPositionWithCorrectiveOffset = gridPositionCorrection + xyPositionOfGrid;
            // Example: with 10 rows, _centeredPosition (0, 0) and zero offsets, world point (−2.3,
            // 1.2) gives x = 1.7 and y = 0 + 1.0 − 1.2 + 4 = 3.8, which truncate to cell (1, 3).
            Vector2Int gridPositionAsVector2Int = new Vector2Int((int)gridPositionWithCorrectiveOffset.x, (int)gridPositionWithCorrectiveOffset.y);
            return gridPositionAsVector2Int;
        }

        public override Vector2Int GetModelPositionFromScreenPosition(Vector3 screenSpacePosition)
        {
            float extraVertical = 0.0f;

            if (_gridSize.height > 8)
            {
                extraVertical = (_gridSize.height - 8) / 2 + 0.5f;
            }

            if (_gridSize.height > 8 && _gridSize.height % 2 != 1)
            {
                extraVertical -= 0.5f;
            }

            // The screen point goes through the game camera first, so this needs
            // GameViewCamera.Instance. The rest repeats the world-position mapping step for step.
            Vector3 worldSpacePosition = GameViewCamera.Instance.camera.ScreenToWorldPoint(screenSpacePosition);
            Vector3 xyPositionOfGrid = new Vector3(worldSpacePosition.x - _centeredPosition.x + xOffset,
                _centeredPosition.y + yOffset + extraVertical - worldSpacePosition.y, 0);
            Vector3 gridPositionCorrection = new Vector3(4f, 4f);
            Vector3 gridPositionWithCorrectiveOffset = gridPositionCorrection + xyPositionOfGrid;
            Vector2Int gridPositionAsVector2Int = new Vector2Int((int)gridPositionWithCorrectiveOffset.x, (int)gridPositionWithCorrectiveOffset.y);
            return gridPositionAsVector2Int;
        }

        protected override float GetScale()
        {
            if (_GameObject != null)
            {
                // Board scale is read from x alone, so callers treat it as uniform; without a root
                // it is 1.
                return _GameObject.transform.localScale.x;
            }

            return 1.0f;
        }

        protected override void SetScale(float _scale)
        {
            if (_GameObject != null)
            {
                // x and y take the new scale, and z keeps its current value.
                _GameObject.transform.localScale = new Vector3(_scale, _scale, _GameObject.transform.localScale.z);
            }
        }

        public override void GemStartedMoving(GemMovedEvent gemMovedEvent)
        {
            GemView gemView = GetGemViewForGem(gemMovedEvent.Gem);
            // A move that changes both x and y switches the gem to its no-clip variant;
            // GemStoppedMoving switches it back.
            if (gemMovedEvent.SourcePosition.x != gemMovedEvent.DestinationPosition.x &&
                gemMovedEvent.SourcePosition.y != gemMovedEvent.DestinationPosition.y)
            {
                gemView.SetNoClipVariant();
            }

            if (_levelMode == LevelDescription.LevelModeType.Dig)
            {
                // In Dig levels the gem is fully desaturated while the top visible row is below
                // row 0, and shown in full colour otherwise. Other modes always use full colour.
                if (MinVisibleBounds.y > 0)
                {
                    gemView.SetDesaturation(1.0f);
                }
                else
                {
                    gemView.SetDesaturation(0.0f);
                }
            }
            else
            {
                gemView.SetDesaturation(0.0f);
            }
        }

        public override void GemStoppedMoving(GemRef gem)
        {
            GemView gemView = GetGemViewForGem(gem);
            // The clip variant is set again on every stop, whether or not the move switched it
            // off.
            gemView.SetClipVariant();

            if (_levelMode == LevelDescription.LevelModeType.Dig)
            {
                if (MinVisibleBounds.y > 0)
                {
                    gemView.SetDesaturation(1.0f);
                }
                else
                {
                    gemView.SetDesaturation(0.0f);
                }
            }
            else
            {
                gemView.SetDesaturation(0.0f);
            }
        }

        float prevMax;
        float prevMin;

        public override void Dispose()
        {
            base.Dispose();

            // The base cleanup runs first, then the mask is released. The static shader is cleared
            // so the next board's first clip pass loads it again, and the highlight material
            // reference is dropped.
            _boardClipping.Dispose();
            _replacementShader = null;

            _tileHighlightMaterial = null;
        }
    }
}
