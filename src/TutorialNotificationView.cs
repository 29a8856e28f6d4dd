using UnityEngine;
using System;
using System.Collections.Generic;
using Match3;
using CommonTypes;

public abstract class TutorialStageView
{
    public void SetupBoostUnlock(TutorialStageData tutorialStageData)
    {
        // Unlocking only happens for a real boost type. Awarding needs both the unlock and a
        // positive count, so a count on its own grants nothing.
        if (tutorialStageData.BoostToUnlock != Match3.BoostType.NONE)
        {
            SingletonBehaviour<TutorialManager>.Instance.BoostUnlocked(tutorialStageData.BoostToUnlock);

            if (tutorialStageData.NumBoostsAwarded > 0)
            {
                Match3.BoostManager.Instance.AwardBoost(tutorialStageData.BoostToUnlock, Match3.BoostManager.BoostSource.tutorial, tutorialStageData.NumBoostsAwarded, string.Empty);
            }
        }
    }

    public virtual void SetupBG(TutorialBG tutorialBG)
    {
        tutorialBG.Setup(null, MeshUtils.HoleEdgeType.LINE);
    }

    protected bool _errorInitialising = false;
    public bool ErrorInitialising { get { return _errorInitialising; } }

    private static Dictionary<string, Texture> _textureCache = new Dictionary<string, Texture>();

    private const float UI_RECT_EXTRA_SCALE = 0.1f;

    public static Camera GetUICameraForElementType(TutorialStageData.UIElementType elementType)
    {
        Camera cameraToUse = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

        // In portrait, boost elements are drawn by the in-front camera
        if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT && TutorialStageData.IsBoostUIElement(elementType))
            cameraToUse = SingletonBehaviour<GameVisuals>.Instance._InFrontCamera;
        
        return cameraToUse;
    }

    public virtual void UpdateHighlightData(TutorialStageData tutorialStage){ }

    public void SetupCharacterAndText(TutorialStageData tutorialStage)
    {
        SingletonBehaviour<TutorialView>.Instance.gameObject.SetActive(true);

        // A stage with no text key still shows the tutorial view but is not placed at all.
        if (string.IsNullOrEmpty(tutorialStage.TextKey))
            return;

        SingletonBehaviour<TutorialView>.Instance.SetupText(tutorialStage.TextKey);

        // The top bar's height is taken from the usable height. vertOffset moves the centre down
        // by half of that, so the panel is centred in the area below the bar.
        float screenHeight = Match3.Defines.CAMERA_HEIGHT;
        if (SingletonBehaviour<TopBarWindow>.Instance != null)
        {
            screenHeight -= TopBarWindow.GetBarHeight();
        }
        float  halfWidth  = 0.5f * Match3.Defines.CAMERA_WIDTH;
        float  halfHeight = 0.5f * screenHeight;

        float vertOffset = -(Match3.Defines.CAMERA_HEIGHT - screenHeight) * 0.5f;

        Vector3 newPosition = Vector3.zero;

        switch (tutorialStage.Position)
        {
            case TutorialStageData.ScreenPosition.TOP_RIGHT:
                newPosition.x = halfWidth - SingletonBehaviour<TutorialView>.Instance._TextAndCharacterWidth * 0.5f;
                newPosition.y = vertOffset + halfHeight - SingletonBehaviour<TutorialView>.Instance._TextAndCharacterHeight * 0.5f;
                SingletonBehaviour<TutorialView>.Instance._TutorialPanelGO.transform.localPosition = newPosition;
                break;
            case TutorialStageData.ScreenPosition.MIDDLE_RIGHT:
                newPosition.x = halfWidth - SingletonBehaviour<TutorialView>.Instance._TextAndCharacterWidth * 0.5f;
                newPosition.y = vertOffset;
                SingletonBehaviour<TutorialView>.Instance._TutorialPanelGO.transform.localPosition = newPosition;
                break;
            case TutorialStageData.ScreenPosition.BOTTOM_RIGHT:
                newPosition.x = halfWidth - SingletonBehaviour<TutorialView>.Instance._TextAndCharacterWidth * 0.5f;
                newPosition.y = vertOffset - halfHeight + SingletonBehaviour<TutorialView>.Instance._TextAndCharacterHeight * 0.5f;
                SingletonBehaviour<TutorialView>.Instance._TutorialPanelGO.transform.localPosition = newPosition;
                break;
            case TutorialStageData.ScreenPosition.INVALID_POSITION:
                bool isForTile = IsTutorialStageForATile(tutorialStage);

                // A stage with no fixed screen position must have exactly one anchor, either a
                // tile or a UI element. Having neither, or both, throws here.
                if (tutorialStage.AnchorElement == TutorialStageData.UIElementType.INVALID_ELEMENT && !isForTile)
                    throw new Exception(string.Format("You must specify a Tile Position or Anchor Element on a tutorial stage (AnchorElement : {0}, StageKey : {1}).", tutorialStage.AnchorElement, tutorialStage.TextKey));

                if (tutorialStage.AnchorElement != TutorialStageData.UIElementType.INVALID_ELEMENT && isForTile)
                    throw new Exception(string.Format("You have specified a Tile Position AND Anchor Element on a tutorial stage (AnchorElement : {0}, StageKey : {1}).", tutorialStage.AnchorElement, tutorialStage.TextKey));

                float offsetX = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? tutorialStage.AnchorLandscapeOffsetX : tutorialStage.AnchorPortraitOffsetX;
                float offsetY = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? tutorialStage.AnchorLandscapeOffsetY : tutorialStage.AnchorPortraitOffsetY;
                // Get the screen position for the element (accounting for offset)
                Vector3 uiScreenPos = CalculateScreenPosForAnchor(tutorialStage, offsetX, offsetY);        // Get the screen point for AnchorObject
                // Convert to world position
                Vector3 uiWorldPos = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera.ScreenToWorldPoint(uiScreenPos);

                // Calculate the world rect for both the anchor tile and the tutorial text view
                Rect tileWorldRect = CalculateWorldRectForAnchor(tutorialStage);
                Rect tutorialViewWorldRect = CalculateWorldRectForTutorialView(tutorialStage);

                // This always stores the landscape offsets, even in portrait.
                SingletonBehaviour<TutorialView>.Instance._AnchorOffset = new Vector2(tutorialStage.AnchorLandscapeOffsetX, tutorialStage.AnchorLandscapeOffsetY);
                bool targetLeft = true;
                // In landscape, an anchor whose world x is in the left quarter of CAMERA_WIDTH
                // gets the text to its right. Every other anchor gets the text above or below it.
                if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE && (tileWorldRect.x < Match3.Defines.CAMERA_WIDTH * 0.25f))
                {
                    // ok, we're on the left, don't go right!
                    targetLeft = false;
                }
                

                // Set up the default values
                newPosition.x = uiWorldPos.x;
                newPosition.y = uiWorldPos.y;

                // Then get the direction the tutorial is facing
                TutorialStageData.FloatingOverride direction = TutorialStageData.FloatingOverride.INVALID_OVERRIDE;
                if (targetLeft == true)
                {
                    // The comparison uses a screen-pixel y against half of Screen.height, so the
                    // split falls at mid-screen.
                    // An anchor in the upper half puts the text below it, and a lower one puts it
                    // above.
                    if (uiScreenPos.y > Screen.height * 0.5f)    // Pointing down
                        direction = TutorialStageData.FloatingOverride.DOWN;
                    else
                        direction = TutorialStageData.FloatingOverride.UP;
                }
                else
                {
                    direction = TutorialStageData.FloatingOverride.RIGHT;
                }


                
                // Then decide correct placement for it, (respecting overrides and input spacing values)
                float spacing = 0.0f;
                if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
                    spacing = tutorialStage.AnchorSpacing;

                if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
                    spacing = tutorialStage.AnchorPortraitSpacing;

                // A per-orientation override from the stage data replaces the direction worked out
                // above. INVALID_OVERRIDE keeps the automatic choice.
                if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE && tutorialStage.AnchorLandscapeOverride != TutorialStageData.FloatingOverride.INVALID_OVERRIDE)
                    direction = tutorialStage.AnchorLandscapeOverride;

                if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT && tutorialStage.AnchorPortraitOverride != TutorialStageData.FloatingOverride.INVALID_OVERRIDE)
                    direction = tutorialStage.AnchorPortraitOverride;

                // Each offset adds the spacing and half the anchor's size to half the text view's
                // size, so the two rects just touch plus the spacing. For example, with spacing
                // 10, anchor height 40 and view height 60, UP puts the centre 10+20+30 = 60 above
                // the anchor. A direction not listed leaves the anchor's own position.
                switch (direction)
                {
                    case TutorialStageData.FloatingOverride.UP:
                        newPosition.y = uiWorldPos.y + spacing + (tileWorldRect.height * 0.5f) + (tutorialViewWorldRect.height * 0.5f);
                        break;

                    case TutorialStageData.FloatingOverride.DOWN:
                        newPosition.y = uiWorldPos.y - spacing - (tileWorldRect.height * 0.5f) - (tutorialViewWorldRect.height * 0.5f);
                        break;

                    case TutorialStageData.FloatingOverride.RIGHT:
                        newPosition.x = uiWorldPos.x + spacing + (tileWorldRect.width * 0.5f) + (tutorialViewWorldRect.width * 0.5f);
                        break;

                    case TutorialStageData.FloatingOverride.LEFT:
                        newPosition.x = uiWorldPos.x - spacing - (tileWorldRect.width * 0.5f) - (tutorialViewWorldRect.width * 0.5f);
                        break;
                    
                }

                // In portrait the text is always centred horizontally and only the vertical
                // placement is used. The off-screen clamp only runs in landscape.
                if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
                {
                    // leave x position alone
                    newPosition.x = 0;
                }
                else
                {
                    // Check to see if the viewing bounds are off the side of the screen
                    newPosition = AdjustCenterPosForOffsceenRect(newPosition, tutorialViewWorldRect);
                }

                Vector3 eScale = SingletonBehaviour<TutorialView>.Instance._EllieSprite.transform.localScale;
                // The sprite is mirrored by negating its x scale, and only when its current sign
                // disagrees with the wanted facing. This keeps repeated calls from flipping it
                // back and forth.
                if ((tutorialStage.SpeakerDirection == TutorialStageData.CharacterDirection.RIGHT && eScale.x < 0) || (tutorialStage.SpeakerDirection == TutorialStageData.CharacterDirection.LEFT && eScale.x > 0))
                {
                    Vector3 newScale = new Vector3(-eScale.x, eScale.y, eScale.z);
                    SingletonBehaviour<TutorialView>.Instance._EllieSprite.transform.localScale = newScale;
                }

                // Set the position, the z value may have been relevant before
                SingletonBehaviour<TutorialView>.Instance._TutorialTextPanel.gameObject.transform.position = new Vector3(newPosition.x, newPosition.y, SingletonBehaviour<TutorialView>.Instance._TutorialTextPanel.gameObject.transform.position.z);

                break;
        }

        // if portrait, set to center
        if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
        {
            Vector3 setPos = SingletonBehaviour<TutorialView>.Instance._TutorialTextPanel.gameObject.transform.localPosition;
            SingletonBehaviour<TutorialView>.Instance._TutorialTextPanel.gameObject.transform.localPosition = new Vector3(0, setPos.y, setPos.z);
        }
    }

    /// <summary>
    /// Attempts to find the `position` so that the `tutorialViewBounds` is contained `offset` pixels from the edge of the screen.
    /// Note: Doesn't work with a `Z` rotation (yaw). You can have a pitch, roll orientation.
    /// Note: The default UI camera is currently at 0, 0, -300, with no rotation; this has been untested with a rotated camera.
    /// </summary>
    public static Vector3 AdjustCenterPosForOffsceenRect(Vector3 existingPosition, Rect tutorialViewBounds)
    {
        Camera cam = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

        // Get the world rect of our tutorial view, as local points
        float halfWidth = tutorialViewBounds.width * 0.5f;
        float halfHeight = tutorialViewBounds.height * 0.5f;

        // Correct the position so it is on screen, in screen space
        Vector3 origCentreScreenPos = existingPosition;
        Vector3 botLeftScreenPos = existingPosition;
        botLeftScreenPos.x -= halfWidth;
        botLeftScreenPos.y -= halfHeight;

        Vector3 topRightScreenPos = existingPosition;
        topRightScreenPos.x += halfWidth;
        topRightScreenPos.y += halfHeight;

        // The corners are built in world space from the view rect and then projected, so the
        // overhang tests run in pixels against Screen.width and Screen.height. The corrected
        // centre keeps its projected z, so ScreenToWorldPoint returns it at the same depth.
        Vector3 origCentre = cam.WorldToScreenPoint(origCentreScreenPos);
        Vector3 botLeft = cam.WorldToScreenPoint(botLeftScreenPos);
        Vector3 topRight = cam.WorldToScreenPoint(topRightScreenPos);
        // This is a margin in screen pixels, not world units, so the visible gap stays the same
        // whatever the camera distance.
        float offset = 20;

        // x
        if (botLeft.x < 0)
        {
            // Pushes the centre right by the full overhang plus a 20-pixel margin. For example, a
            // left edge at -50 moves the centre by 70 pixels. The side cases are else-if, so if a
            // box overhangs both edges, only the left edge is corrected.
            origCentre.x += (botLeft.x *= -1) + offset;
        }

        else if (topRight.x > Screen.width)
        {
            // Pulls the centre left by the overhang past Screen.width plus the same 20-pixel
            // margin. The box therefore ends 20 pixels inside the right edge.
            origCentre.x -= (topRight.x - Screen.width) + offset;
        }


        // y
        if (botLeft.y < 0)
        {
            origCentre.y += (botLeft.y *= -1) + offset;
        }

        else if (topRight.y > Screen.height)
        {
            origCentre.y -= (topRight.y - Screen.height) + offset;
        }
                        
        return cam.ScreenToWorldPoint(origCentre);
    }

	public static Vector3 CalculateScreenPosForAnchor(TutorialStageData tutorialStage, float offsetX = 0f, float offsetY = 0f)
	{
		Vector3 anchorObjectWorldPosition = GetAnchorObjectFor(tutorialStage).transform.position;	//get AnchorObject world position
		anchorObjectWorldPosition.x		= anchorObjectWorldPosition.x + offsetX;					
		anchorObjectWorldPosition.y		= anchorObjectWorldPosition.y + offsetY;       				// include offset in values
        
		return GetOriginalCameraFor(tutorialStage).WorldToScreenPoint(anchorObjectWorldPosition);		// convert from world pos to screen
	}
    
    public static Rect CalculateWorldRectForTutorialView(TutorialStageData tutorialStage)
    {
        Camera focusedCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

        // This is currently hardcoded since it was easier. I "got it right" on the 1024x768 resolution so stuck with that screen point
        Vector2 unscaledTextBoxScreenPos = new Vector2(330, 128);
        
        //SmartUI: since the ui elements on the tutorial text are hardcoded 
        // we are doing scaling based on 1024 (for height) from base hardcode, in landscpae only due to orientation only to landscape assets
        float scaleWidth = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? (float) Screen.width / 1024f : 1.0f;
        float scaleHeight = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? (float) Screen.height / 768f : 1.0f;
        float xScreenPos = unscaledTextBoxScreenPos.x*scaleWidth;
        float yScreenPos = unscaledTextBoxScreenPos.y*scaleHeight;
        

        // Convert that to a world position in 3D space
        Vector3 worldPos = focusedCamera.ScreenToWorldPoint(new Vector3(xScreenPos, yScreenPos, 0));
        Vector3 worldOrigin = focusedCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));

        // Set the rect values manually (can't use bounds since we want 3d points for bounds)
        Rect extraHSRect = new Rect(worldOrigin.x, worldOrigin.y, worldPos.x - worldOrigin.x, worldPos.y - worldOrigin.y);

        return extraHSRect;
    }
    
    public static Rect CalculateWorldRectForAnchor(TutorialStageData tutorialStage)
    {
        bool isForTile = IsTutorialStageForATile(tutorialStage);

        Camera originalCamera = GetOriginalCameraFor(tutorialStage);
        Camera focusedCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

        GameObject anchorObject = GetAnchorObjectFor(tutorialStage);

        // The tile rect spans HalfTileWidth on both axes around the tile's centre. It is projected
        // through the tile's camera and back through the focused camera, so it is given in the
        // focused camera's world space.
        if (isForTile)
        {
            // For tiles, we can determine the bounds from the object itself (two corners)
            Vector3 screenPosBL = originalCamera.WorldToScreenPoint(new Vector3(anchorObject.transform.position.x - Defines.HalfTileWidth, anchorObject.transform.position.y - Defines.HalfTileWidth, 0));
            Vector3 screenPosTR = originalCamera.WorldToScreenPoint(new Vector3(anchorObject.transform.position.x + Defines.HalfTileWidth, anchorObject.transform.position.y + Defines.HalfTileWidth, 0));

            // Convert that to a world position in 3D space
            Vector3 worldPosBL = focusedCamera.ScreenToWorldPoint(new Vector3(screenPosBL.x, screenPosBL.y, 0));
            Vector3 worldPosTR = focusedCamera.ScreenToWorldPoint(new Vector3(screenPosTR.x, screenPosTR.y, 0));

            // Set the rect values manually (can't use bounds since we want 3d points for bounds)
            return new Rect(worldPosBL.x, worldPosBL.y, worldPosTR.x - worldPosBL.x, worldPosTR.y - worldPosBL.y);
        }


        // For UI elements, use the widget bounds (all widgets must be combined to get the full rect)
        // This currently doesn't credit for padding added to individual widgets, should be able to do so
        Bounds totalWidgetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(anchorObject.transform);
        Vector3 bL = totalWidgetBounds.min;
        Vector3 tR = totalWidgetBounds.max;

        // Convert world corners to screen corners
        Vector3 screenPosBL2 = originalCamera.WorldToScreenPoint(new Vector3(bL.x, bL.y, 0));
        Vector3 screenPosTR2 = originalCamera.WorldToScreenPoint(new Vector3(tR.x, tR.y, 0));

        // Convert that to a world position in 3D space
        Vector3 worldPosBL2 = focusedCamera.ScreenToWorldPoint(new Vector3(screenPosBL2.x, screenPosBL2.y, 0));
        Vector3 worldPosTR2 = focusedCamera.ScreenToWorldPoint(new Vector3(screenPosTR2.x, screenPosTR2.y, 0));

        // Set the rect values manually (can't use bounds since we want 3d points for bounds)
        return new Rect(worldPosBL2.x, worldPosBL2.y, worldPosTR2.x - worldPosBL2.x, worldPosTR2.y - worldPosBL2.y);
    }

    public static bool IsTutorialStageForATile(TutorialStageData tutorialStage)
    {
        // A tile anchor needs exactly two coordinates, and neither may be -1. Any other list means
        // the stage anchors to a UI element instead.
        return tutorialStage.AnchorTile.Count == 2 && tutorialStage.AnchorTile[0] != -1 && tutorialStage.AnchorTile[1] != -1;
    }

    public static GameObject GetAnchorObjectFor(TutorialStageData tutorialStage)
    {
        bool isTile = IsTutorialStageForATile(tutorialStage);

        if (!isTile)
            return FindUIElement(tutorialStage.AnchorElement);

        Vector2Int tilePos = new Vector2Int(tutorialStage.AnchorTile[0], tutorialStage.AnchorTile[1]);
        TileView tileView = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetTileViewForPosition(tilePos);

        return tileView._GameObject;
    }

    public static Camera GetOriginalCameraFor(TutorialStageData tutorialStage)
    {
        Camera originalCamera;
        if (tutorialStage.AnchorCamera == TutorialStageData.ConversionCamera.INFRONT_CAMERA)
            originalCamera = SingletonBehaviour<GameVisuals>.Instance._InFrontCamera;
        else if (tutorialStage.AnchorCamera == TutorialStageData.ConversionCamera.BEHIND_CAMERA)
            originalCamera = SingletonBehaviour<GameVisuals>.Instance._BehindCamera;
        else if (tutorialStage.AnchorCamera == TutorialStageData.ConversionCamera.FOCUSED_CAMERA)
            originalCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;
        else        //default
            originalCamera = SingletonBehaviour<GameVisuals>.Instance._InFrontCamera;

        // Tile anchors always use the game view camera. This replaces whatever AnchorCamera is set
        // in the stage data.
        if (IsTutorialStageForATile(tutorialStage))
            originalCamera = SingletonBehaviour<GameViewCamera>.Instance.camera;

        return originalCamera;
    }

    private enum AnchoredPosition
    {
        Top = 0,
        Bottom,
        Left,
        Right
    }

    public virtual void Cleanup()
    {
        // The texture cache is static, so clearing it here empties it for every stage view, not
        // just this one.
        _textureCache.Clear();
        SingletonBehaviour<TutorialView>.Instance.CleanupSwapFinger();
        SingletonBehaviour<TutorialView>.Instance.CleanupFocusCorners();
    }

    /// <summary>
    /// Gets the position of any uiGameObject in a space defined by baseTransform
    /// </summary>
    /// <returns>Vector3 containing the position of the object in the baseTransform space</returns>
    protected Vector3 GetGameUIBoundsInThisSpace(GameObject uiGameObject, Transform baseTransform, Camera targetObjectCamera)
    {
        if (uiGameObject != null)
        {
            // Get Worldspace position of UI object
            Vector3 elementWorldPos = uiGameObject.transform.position;

            Camera WSCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

            // Convert local worldspace for UI element to screenspace for our target camera
            //	This will also convert the local coordinate information for our target camera
            Vector3 baseScreenPos = targetObjectCamera.WorldToScreenPoint(elementWorldPos);

            // Convert this back into worldspace for our core GUI camera
            Vector3 newBasePos = WSCamera.ScreenToWorldPoint(baseScreenPos);

            // Convert this new position into the bounds space
            Vector3 newPosInBounds = baseTransform.InverseTransformPoint(newBasePos);

            return newPosInBounds;
        }

        // A null object gives the zero vector, which looks the same as a real position at the
        // local origin.
        return Vector3.zero;
    }


    protected Rect? GetGameUIRectInThisSpace(GameObject uiGameObject, Transform baseTransform, Camera targetObjectCamera, Vector2 offset, Vector2 padding)
    {
        if (uiGameObject != null)
        {
            UIWidget[] widgets = uiGameObject.GetComponentsInChildren<UIWidget>();
            // Returns null when the object is missing or has no UIWidget under it, so a caller can
            // tell that no rect exists.
            if (widgets.Length > 0)
            {
                Camera WSCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

                // Convert local worldspace for UIWidget corners to screenspace in the gameview camera
                Bounds totalBounds = NGUIMath.CalculateAbsoluteWidgetBounds(uiGameObject.transform);
                Vector3 bL = totalBounds.min;                                                            // 4 corners (min/max)
                Vector3 oldScreenBasePos = targetObjectCamera.WorldToScreenPoint(bL);          // Convert local worldspace for UIWidget corners to screenspace in the gameview camera

                // Convert these corners back into WindowStackController-space worldspace
                Vector3 newScreenBasePos = WSCamera.ScreenToWorldPoint(oldScreenBasePos);

                // Convert these new TopLeft and BottomRight corners into the bounds space
                Vector3 bottomLeftPos = baseTransform.InverseTransformPoint(newScreenBasePos);


                // Convert local worldspace for UIWidget corners to screenspace in the gameview camera
                Vector3 tR = totalBounds.max;                                                            // 4 corners (min/max)
                Vector3 oldScreenBasePos2 = targetObjectCamera.WorldToScreenPoint(tR);          // Convert local worldspace for UIWidget corners to screenspace in the gameview camera

                // Convert these corners back into WindowStackController-space worldspace
                Vector3 newScreenBasePos2 = WSCamera.ScreenToWorldPoint(oldScreenBasePos2);

                // Convert these new TopLeft and BottomRight corners into the bounds space
                Vector3 topRightPos = baseTransform.InverseTransformPoint(newScreenBasePos2);

                float newWidth = topRightPos.x - bottomLeftPos.x;
                float newHeight = topRightPos.y - bottomLeftPos.y;

                // The rect grows by 10% of its size, split evenly on both sides, and then by
                // padding on each side. For example, a width of 100 with padding.x of 5 gives
                // 100+10+10 = 120, and the left edge moves 5+5 = 10 to the left. The offset then
                // moves the whole rect.
                float extraW = newWidth * UI_RECT_EXTRA_SCALE;      // add a little extra onto it
                float extraH = newHeight * UI_RECT_EXTRA_SCALE;

                return new Rect(bottomLeftPos.x - (extraW * 0.5f) - padding.x + offset.x, bottomLeftPos.y - (extraH * 0.5f) - padding.y + offset.y, newWidth + extraW + (padding.x * 2.0f), newHeight + extraH + (padding.y * 2.0f));
            }
        }

        return null;
    }

    /// <summary>
    /// Util function for getting the position of a tutorial anchor object within this tutorial stage view
    /// </summary>
    /// <param name="baseTransform">Transform of this GameObject</param>
    protected Vector3 GetUIBoundsInThisSpace(GameObject uiGameObject, Transform baseTransform)
    {
        if (uiGameObject != null)
        {
            Vector3 elementWorldPos = uiGameObject.transform.position;
            return ConvertWorldToLocalPosition(elementWorldPos, baseTransform);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Util function for getting the position of a tutorial anchor object within this tutorial stage view
    /// </summary>
    /// <param name="baseTransform">Transform of this GameObject</param>
    protected Vector3 ConvertWorldToLocalPosition(Vector3 pos, Transform baseTransform)
    {
        return baseTransform.InverseTransformPoint(pos);
    }

    /// <summary>
    /// Gets the bounds of a tile in the specified space (two corners from the tile)
    /// </summary>
    /// <param name="tilePosition">Vector2Int - GridPosition of the tile to evaluate</param>
    /// <param name="gameView">GameView - the view within which to get the tile</param>
    /// <param name="baseTransform">Transform - the transform of the intended view space to place these points</param>
    /// <returns>Vector2 representing the width and height of this one tile in the target space</returns>
    protected Vector2 GetTileDimensionsInThisSpace(Vector2Int tilePosition, GameView gameView, Transform baseTransform)
    {
        Vector2 dims = Vector2.zero;

        if (gameView != null && gameView.BoardView != null)
        {
            BoardView boardView = gameView.BoardView;
            TileView tileView = boardView.GetTileViewForPosition(tilePosition);
            if (tileView != null)
            {
                // Tile corners are projected through the game view camera and back through the
                // focused camera, so the size is measured in the caller's local space.
                Camera gameCamera = SingletonBehaviour<GameViewRoot>.Instance.GetComponentInChildren<Camera>();
                Camera focusedCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;
                Vector3 tileWorldPos = tileView._GameObject.transform.position;
                // These corners are really bottom-left and top-right, since y is reduced for the
                // first one. The difference between them therefore gives a positive width and
                // height.
                Vector3 topLeftWorldPos = new Vector3(tileWorldPos.x - Defines.HalfTileWidth, tileWorldPos.y - Defines.HalfTileHeight, tileWorldPos.z);
                Vector3 bottomRightWorldPos = new Vector3(tileWorldPos.x + Defines.HalfTileWidth, tileWorldPos.y + Defines.HalfTileHeight, tileWorldPos.z);

                // Convert local worldspace to screenspace in the gameview camera
                Vector3 oldTileTopLeft = gameCamera.WorldToScreenPoint(topLeftWorldPos);
                Vector3 oldTileBottomRight = gameCamera.WorldToScreenPoint(bottomRightWorldPos);

                // Convert these corners back into WindowStackController-space worldspace
                Vector3 newTileBottomLeft = focusedCamera.ScreenToWorldPoint(oldTileTopLeft);
                Vector3 newTileTopRight = focusedCamera.ScreenToWorldPoint(oldTileBottomRight);

                // Convert these new TopLeft and BottomRight corners into the bounds space
                Vector3 tileTopLeft = baseTransform.InverseTransformPoint(newTileBottomLeft);
                Vector3 tileBottomRight = baseTransform.InverseTransformPoint(newTileTopRight);

                dims.x = tileBottomRight.x - tileTopLeft.x;
                dims.y = tileBottomRight.y - tileTopLeft.y;
            }
        }

        // Returns zero size when the game view, board or tile is missing.
        return dims;
    }

    /// <summary>
    /// Util function for getting the position of a tile in the specified space
    /// </summary>
    /// <param name="tilePosition">Vector2Int - GridPosition of the tile to evaluate</param>
    /// <param name="gameView">GameView - the view within which to get the tile</param>
    /// <param name="baseTransform">Transform - the transform of the intended view space to place these points</param>
    /// <returns>Vector3 representing the position of the tile in the target space</returns>
    protected Vector3 GetTileBoundsInThisSpace(Vector2Int tilePosition, GameView gameView, Transform baseTransform)
    {
        if (gameView != null && gameView.BoardView != null)
        {
            BoardView boardView = gameView.BoardView;
            TileView tileView = boardView.GetTileViewForPosition(tilePosition);
            if (tileView != null)
            {
                Camera gameCamera = SingletonBehaviour<GameViewRoot>.Instance.GetComponentInChildren<Camera>();
                Camera focusedCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;
                Vector3 tileWorldPos = tileView._GameObject.transform.position;

                // Convert local worldspace to screenspace in the gameview camera
                Vector3 tilePos = gameCamera.WorldToScreenPoint(tileWorldPos);

                // Convert this back into WindowStackController-space worldspace
                Vector3 newTilePos = focusedCamera.ScreenToWorldPoint(tilePos);

                // Convert this new position into the bounds space
                Vector3 newTileBounds = baseTransform.InverseTransformPoint(newTilePos);

                return newTileBounds;
            }
        }

        // Returns the zero vector when the game view, board or tile is missing, which looks the
        // same as a tile at the local origin.
        return Vector3.zero;
    }

    public static GameObject FindUIElement(TutorialStageData.UIElementType uiElementType)
    {
        switch (uiElementType)
        {
            case TutorialStageData.UIElementType.TARGET_BOX:
                return SingletonBehaviour<GameVisuals>.Instance._GameHUD._TargetBox.gameObject;
            case TutorialStageData.UIElementType.MOSHLING_DJQUACK:
                Moshling djQuack = MoshlingLoader.LoadMoshling("DJQuack");
                return SingletonBehaviour<MoshlingCollectionRoot>.Instance.GetGameObjectForMoshling(djQuack);
            case TutorialStageData.UIElementType.MOSHLING_INFO_CLOSE_BUTTON:
                // These popup anchors return null when their window is not open. Callers that read
                // transform from the result will fail in that case.
                return (SingletonBehaviour<MoshlingInspectorUI>.Instance != null) ? SingletonBehaviour<MoshlingInspectorUI>.Instance._CloseButton : null;
            case TutorialStageData.UIElementType.BUY_ITEM_POPUP_BUY_BUTTON:
                return (SingletonBehaviour<MultipleBoostPurchaseUI>.Instance != null && SingletonBehaviour<MultipleBoostPurchaseUI>.Instance.buyButtonSmall) ? SingletonBehaviour<MultipleBoostPurchaseUI>.Instance.buyButtonSmall : null;
            case TutorialStageData.UIElementType.BUY_ITEM_POPUP:
                return (SingletonBehaviour<MultipleBoostPurchaseUI>.Instance != null) ? SingletonBehaviour<MultipleBoostPurchaseUI>.Instance.gameObject : null;
            case TutorialStageData.UIElementType.EXTRA_TURNS_PRELEVEL_BOOST_BUTTON:
                return SingletonBehaviour<BoostSelectionUI>.Instance._ExtraMovesButton.gameObject;
            case TutorialStageData.UIElementType.SUPER_GEMS_PRELEVEL_BOOST_BUTTON:
                return SingletonBehaviour<BoostSelectionUI>.Instance._SuperGemsButton.gameObject;
            case TutorialStageData.UIElementType.IN_GAME_HAMMER_BOOST:
                return SingletonBehaviour<InGameBoostHolder>.Instance._HammerButton.gameObject;
            case TutorialStageData.UIElementType.IN_GAME_SHIELD_BOOST:
                return SingletonBehaviour<InGameBoostHolder>.Instance._ShieldButton.gameObject;
            case TutorialStageData.UIElementType.IN_GAME_LOCK_TILE_BOOST:
                return SingletonBehaviour<InGameBoostHolder>.Instance._LockTileButton.gameObject;
            case TutorialStageData.UIElementType.HARD_CURRENCY_ON_TOP_BAR:
                return SingletonBehaviour<TopBarWindow>.Instance._HardCurrency;
            case TutorialStageData.UIElementType.SOFT_CURRENCY_ON_TOP_BAR:
                return SingletonBehaviour<TopBarWindow>.Instance._SoftCurrency;
            case TutorialStageData.UIElementType.LIVES_ON_TOP_BAR:
                return SingletonBehaviour<TopBarWindow>.Instance._LivesParent;
            case TutorialStageData.UIElementType.IN_GAME_TELEPORT_BOOST:
                return SingletonBehaviour<InGameBoostHolder>.Instance._TeleportButton.gameObject;
            case TutorialStageData.UIElementType.IN_GAME_SHUFFLE_BOOST:
                return SingletonBehaviour<InGameBoostHolder>.Instance._ShuffleButton.gameObject;
            case TutorialStageData.UIElementType.PERMA_BOOST_BUTTON:
                return SingletonBehaviour<MoshlingCollectionRoot>.Instance._MoshlingTreehouseUI.FirstSet._MedallionTexture.gameObject;
            case TutorialStageData.UIElementType.SOFT_CURRENCY_METER:
                return SingletonBehaviour<TopBarWindow>.Instance._SoftCurrency;
            case TutorialStageData.UIElementType.WORLD_MAP_ISLAND:
                // This is a fixed island index, not one taken from the stage data.
                return SingletonBehaviour<WorldMap>.Instance.GetIslandGO(2);
            default:
                return null;
        }
    }

    public virtual void Activate() { }
}

public class TextTutorialView : TutorialStageView
{
    Boolean _wasHandlingTouches = false;

    public TextTutorialView(TutorialStageData tutorialStage)
    {
        SetupCharacterAndText(tutorialStage);
        
        SetupBoostUnlock(tutorialStage); 

        // The sounds play only for positive amounts, but Add is always called, even with zero.
        if (tutorialStage.SoftCurrencyAwarded > 0)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundType.ADD_JELLYBEANS);
        }
        PlayerData.Instance.Bank.SoftCurrency.Add(tutorialStage.SoftCurrencyAwarded, "tutorial");
        
        if (tutorialStage.HardCurrencyAwarded > 0)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundType.ADD_DIAMONDS);
        }
        
        PlayerData.Instance.Bank.HardCurrency.Add(tutorialStage.HardCurrencyAwarded, "tutorial");

        // Touch handling is only stopped if it was running, and the saved flag makes sure Cleanup
        // only restarts what this view stopped. Cleanup must run to give touch input back.
        _wasHandlingTouches = SingletonBehaviour<GameTouchManager>.Instance.IsHandlingTouches;
        if (_wasHandlingTouches)
        {
            SingletonBehaviour<GameTouchManager>.Instance.StopHandlingTouches();
        }

    }

    public override void Cleanup()
    {
        base.Cleanup();

        // This restores the touch handling that the constructor paused, and only if it was active
        // before.
        if (_wasHandlingTouches)
        {
            SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
        }
    }

}
