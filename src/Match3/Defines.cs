/*
 * Gathers game-wide constants and values that depend on the running device, read through static
 * members. Most getters query the DeviceManager singleton on every read, so their result follows
 * the current orientation or device type rather than being cached. Some, like
 * CLIP_GENERATION_SHADER, also push global shader values as a side effect. Tile and gem sizes come
 * from private static fields, while CAMERA_WIDTH and CAMERA_HEIGHT derive each other from the
 * screen aspect ratio around one fixed side per orientation.
 */
using System;
using CommonTypes;
using UnityEngine;

namespace Match3
{
    public class Defines
    {
        // Grid
        public const int MAX_VISBLE_GRID_WIDTH = 8;
        public const int MAX_VISBLE_GRID_HEIGHT = 8;

        // Jelly Visual
        public const float JELLY_BOUNCE_AMPLITUDE = 0.0f;

        /// <summary>
        /// Backing values for TileWidth, HalfTileWidth and the other size properties; Border sizes
        /// its half-tile quads from HalfTileWidth and HalfTileHeight, which are 0.5 with these
        /// values.
        /// </summary>
        private static float _tileWidth = 1.0f;
        private static float _tileHeight = 1.0f;
        private static float _boardEdgePadding = 0.4f;

        private static float _gemWidth = 1.01f;
        private static float _gemHeight = 1.01f;
         
        /// <summary>
        /// Enum values are read once when the class is first used; DirectionValues and
        /// GemColorValues hand out these same array instances, so writing into a returned array
        /// changes it for every caller.
        /// </summary>
        private static Direction[] _directionValues = (Direction[])Enum.GetValues(typeof(Direction));
        private static GemColor[] _gemColorValues = (GemColor[])Enum.GetValues(typeof(GemColor));
        
        private const float TILE_WIDTH = 1.0f;
        private const float TILE_HEIGHT = 1.0f;
        private const float GEM_WIDTH = 1.01f;
        private const float GEM_HEIGHT = 1.01f;

        private const float TILE_SPACING = 0.0f;

        private const float BOARD_EDGE_PADDING = 0.4f;
        
        // Width of the board is made smaller than the width of the screen to give grid more horizontal space while keeping
        // the vertical space unchanged. It improves Fever Mode animations and banners and gives more space for boosters.
        public const float PORTRAIT_BOARD_WIDTH_MODIFIER = 1.06f;
        
        //world space texture parameters with objects in its domain. When modifying texture be sure to modify consts
        public const float VISIBLE_WIDTH_OF_LOADING_TEXTURE = 1024f;
        public const float VISIBLE_HEIGHT_OF_LOADING_TEXTURE = 768f;
        
        public static float VisibleWidthOfLoadingTexture {
            get { return VISIBLE_WIDTH_OF_LOADING_TEXTURE; }
        }
        
        public static float VisibleHeightOfLoadingTexture {
            get { return VISIBLE_HEIGHT_OF_LOADING_TEXTURE; }
        }

        /// <summary>
        /// Returns true on every call; unlike most getters here it does not consult the device.
        /// </summary>
        public static bool JELLY_HAS_FX { get
                                          {
                                              return true;
                                          } }


        
        
        /// <summary>
        /// Only portrait orientation yields true; landscape and any other orientation yield false.
        /// </summary>
        public static bool ANIMATE_IN_GAME_BOOST_APPEARANCE {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                case DeviceManager.OrientationType.LANDSCAPE:
                    return false;
                case DeviceManager.OrientationType.PORTRAIT:
                    return true;
                default:
                    return false;
                }
            }
        }

        public static float GetTopBarHeight(bool boostButtonsVisible) {
            switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                case DeviceManager.OrientationType.LANDSCAPE:
                    return 80f;
                default:
                    return 88f;
            }    
        }

        public static bool PLAY_IDENT {
            get {
                return false;
            }
        }

        // Material Defines
        public static Shader CLIP_GENERATION_SHADER {
            // Reading this property has side effects outside landscape: it sets three global
            // shader floats before returning the clip shader. Two of them are cut-off fractions
            // computed from the current screen and one is a fixed fade of 0.035. Landscape returns
            // a different shader and sets nothing.
            get {
                switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.LANDSCAPE:
                        return Shader.Find("Match3/SolidColorReplacementShader");
                    case DeviceManager.OrientationType.PORTRAIT:
                    default:
                        Shader.SetGlobalFloat("_BottomScreenCutOffPercentage", BOTTOM_SCREEN_CUTOFF_PERCENTAGE);
                        Shader.SetGlobalFloat("_TopScreenCutOffPercentage", BOTTOM_SCREEN_TOP_PERCENTAGE);
                        Shader.SetGlobalFloat("_BottomScreenFadePercentage", 0.035f);
                        return Shader.Find("Match3/BoardClipTextureShader_iPhone");
                }
            }
        }

        // Point where fade shader should start to set 1.0f fill.
        public static float BOTTOM_SCREEN_TOP_PERCENTAGE {
            get {
                // Fraction of screen height from a reference of 822 scaled units: with
                // ScaleToFixedDimension 1 and a 1136-pixel-high screen this is 822 / 1136 ≈ 0.724.
                return SelfInstantiatingSingleton<DeviceManager>.Instance.ScaleToFixedDimension * 822.0f / SelfInstantiatingSingleton<DeviceManager>.Instance.DeviceScreenResolution.height;
            }
        }

        // Point where fade shader should end. At this point it will set 0.0f fill. By changing this we can make
        // shader fade longer which will make the board slide in more slowly.
        public static float BOTTOM_SCREEN_CUTOFF_PERCENTAGE {
            get {
                // Same scaling with 178 units, about 0.157 for the same screen; 822 + 178 = 1000,
                // so at scale 1 on a 1000-pixel screen the two fractions add up to 1.
                return SelfInstantiatingSingleton<DeviceManager>.Instance.ScaleToFixedDimension * 178.0f / SelfInstantiatingSingleton<DeviceManager>.Instance.DeviceScreenResolution.height;
            }
        }

        // Flag that suppresses map animations on selected device types if framerate is choppy
        public static bool SHOW_MAP_ANIMATIONS {
          // These four older iOS types are the ones switched off here; SHOW_MAP_PARTICLES and
          // TARGET_FPS test the same four.
          get {
              switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Device) {
                  case Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA:
                  case Match3Device.Type.IPHONE_3GS:
                  case Match3Device.Type.IPHONE_4:
                  case Match3Device.Type.IPOD_TOUCH_4:
                      return false;

                  default:
                      return true;
              }
          }
        }


        // Flag that suppresses map particles on selected device types
        public static bool SHOW_MAP_PARTICLES {
            get {
                switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Device) {
                    case Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA:
                    case Match3Device.Type.IPHONE_3GS:
                    case Match3Device.Type.IPHONE_4:
                    case Match3Device.Type.IPOD_TOUCH_4:
                        return false;

                    default:
                        return true;
                }
            }
        }

        //Lowers framerate to 40 on devices if necessary.
        public static int TARGET_FPS {
            get {
                switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Device)
                {
                    case Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA:
                    case Match3Device.Type.IPHONE_3GS:
                    case Match3Device.Type.IPHONE_4:
                    case Match3Device.Type.IPOD_TOUCH_4:
                        return 40;

                    default:
                        return 60;
                }
            }
        }

        public static Vector3 GAMEHUD_INTIAL_OFFSET {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.PORTRAIT:
                        // The portrait offset grows with the derived camera height: a 640 by 1136
                        // screen gives CAMERA_HEIGHT 1136, so y = 1136 - 960 + 200 = 376.
                        // Landscape instead shifts left by the whole camera width.
                        float heightDifference = CAMERA_HEIGHT - 960f;

                        return new Vector3(0, heightDifference + (200f), 0);
                    case DeviceManager.OrientationType.LANDSCAPE:
                    default:
                        return new Vector3(-CAMERA_WIDTH, 0, 0);
                }
            }
        }

        // Mosh Collections
        public static int MOSHLING_COLLECTION_NUM_SHELVES 
        {
            get {
                // Landscape uses two shelves and the larger collider below; portrait and any other
                // orientation use four shelves.
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.LANDSCAPE:
                        return 2;
                    case DeviceManager.OrientationType.PORTRAIT:
                    default:
                        return 4;
                }
            }
        }
        
        public static Vector3 MOSHLING_COLLIDER_SIZE {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.LANDSCAPE:
                        return new Vector3(260.0f, 260.0f, 1.0f);
                    case DeviceManager.OrientationType.PORTRAIT:
                    default:
                        return new Vector3(200.0f, 180.0f, 1.0f);
                }
            }
        }

        /// <summary>
        /// Only landscape maps indices: 0-1 to shelf 1, 2-3 to 2, 4-5 to 0, 6-7 to 3. An index
        /// outside 0-7 breaks out to the final return 0, and every other orientation always gets 0.
        /// </summary>
        public static int MOSHLING_COLLECTION_GET_SHELF_INDEX(int moshlingIndex) {
            switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                case DeviceManager.OrientationType.LANDSCAPE:
                    switch(moshlingIndex)
                    {
                        case 0:
                        case 1:
                            return 1;
                        case 2:
                        case 3:
                            return 2;
                        case 4:
                        case 5:
                            return 0;
                        case 6:
                        case 7:
                            return 3;
                    }
                    break;
            }
    
            return 0;
        }

        // Mosh Collection
        public static int MOSHLING_COLLECTION_GET_SHELF_X_COL(int moshlingIndex) {
            // In landscape, even indices 0, 2, 4 and 6 land in column 0 and every other value,
            // including negatives and 8 or more, in column 1; other orientations always return
            // column 0.
            switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                case DeviceManager.OrientationType.LANDSCAPE:
                    switch(moshlingIndex)
                    {
                        case 0:
                        case 2:
                        case 4:
                        case 6:
                            return 0;
                        default:
                            return 1;
                    }
            }
    
            return 0;
        }

            // Mosh Collection Deprecate
        public static int MOSHLING_COLLECTION_GET_SHELF_YPOS(int shelfIndex) {
            // An unknown shelf index falls to the last value of its orientation: -228 in
            // landscape, -330 otherwise.
            switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                case DeviceManager.OrientationType.LANDSCAPE:
                    switch(shelfIndex)
                    {
                        case 0:
                            return 43;
                        case 1:
                        default:
                            return -228;
                    }
                case DeviceManager.OrientationType.PORTRAIT:
                default:
                    switch(shelfIndex)
                    {
                        case 0:
                            return 296;
                        case 1:
                            return 82;
                        case 2:
                            return -120;
                        case 3:
                        default:
                            return -330;
                    }
            }
        }
        public static float BOARD_HEIGHT_PERCENTAGE_OF_SCREEN_HEIGHT_NORMAL {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.LANDSCAPE:
                        return 0.925f;
                    case DeviceManager.OrientationType.PORTRAIT:
                    default:
                       // Portrait uses the loading texture width less 30 units against
                       // Screen.height: at scale 1 on a 1136-pixel screen, 994 / 1136 ≈ 0.875.
                       return SelfInstantiatingSingleton<DeviceManager>.Instance.ScaleToFixedDimension *
                            (VISIBLE_WIDTH_OF_LOADING_TEXTURE - 30f) / UnityEngine.Screen.height;
                }
            }
        }
                
        public static float BOARD_HEIGHT_PERCENTAGE_OF_SCREEN_HEIGHT_DIG {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.LANDSCAPE:
                        return 0.925f;
                    case DeviceManager.OrientationType.PORTRAIT:
                    default:
                        // Unlike the normal variant, this keeps the full 1024 units and divides by
                        // DeviceScreenResolution.height instead of Screen.height; 1024 / 1136 ≈
                        // 0.901 for the same screen.
                        return SelfInstantiatingSingleton<DeviceManager>.Instance.ScaleToFixedDimension *
                            VISIBLE_WIDTH_OF_LOADING_TEXTURE / SelfInstantiatingSingleton<DeviceManager>.Instance.DeviceScreenResolution.height;
                }
            }
        }

        public static float BOARD_WIDTH_PERCENTAGE_OF_SCREEN_WIDTH {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation) {
                    case DeviceManager.OrientationType.LANDSCAPE:
                        return 0.74f;
                    case DeviceManager.OrientationType.PORTRAIT:
                    default:
                        return 1f;
                }
            }
        }

        /// <summary>
        /// Each orientation fixes one camera side and derives the other from GetScreenSize's aspect
        /// ratio: landscape fixes height at 768, portrait fixes width at 640. Each getter calls the
        /// other only in the branch where the other returns its constant, so the mutual calls stop
        /// after one step.
        /// </summary>
        public static int CAMERA_HEIGHT
        {
            get
            {
                if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE) {
                    return 768;
                }
                else {
                    Size2DInt size = SelfInstantiatingSingleton<DeviceManager>.Instance.GetScreenSize();
                    double aspectRatio = ((double)size.height / (double)size.width);

                    // The cast truncates: a 720 by 1280 screen gives 640 * 1.777… ≈ 1137.8,
                    // returned as 1137.
                    return (int)(CAMERA_WIDTH * aspectRatio);
                }
            }
        }

        public static int CAMERA_WIDTH
        {
            get
            {
                if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE) {
                    Size2DInt size = SelfInstantiatingSingleton<DeviceManager>.Instance.GetScreenSize();
                    double aspectRatio = ((double)size.width / (double)size.height);

                    // Landscape example: a 1136 by 640 screen gives 768 * 1.775 = 1363.2,
                    // truncated to 1363.
                    return (int)(CAMERA_HEIGHT * aspectRatio);
                }
                else {
                    return 640;
                }
            }
        }

        public static float TileWidth {
            get { return _tileWidth; }
        }

        public static float HalfTileWidth {
            get { return _tileWidth / 2; }
        }

        public static float TileHeight {
            get { return _tileHeight; }
        }

        public static float HalfTileHeight {
            get { return _tileHeight / 2; }
        }

        public static float GemWidth {
            get { return _gemWidth; }
        }

        public static float GemHeight {
            get { return _gemHeight; }
        }

        public static Direction[] DirectionValues {
            get { return _directionValues; }
        }

        public static GemColor[] GemColorValues {
            get { return _gemColorValues; }
        }

        /// <summary>
        /// Maps the six gem colors to fixed RGBA bytes, converted implicitly from Color32 to Color;
        /// any other enum value falls back to white.
        /// </summary>
        public static UnityEngine.Color GetColor(GemColor gemColor)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1:
                    return new Color32(11, 184, 215, 255);
                case GemColor.COLOR_2:
                    return new Color32(87, 175, 49, 255);
                case GemColor.COLOR_3:
                    return new Color32(255, 207, 19, 255);
                case GemColor.COLOR_4:
                    return new Color32(255,100,0,255);
                case GemColor.COLOR_5:
                    return new Color32(224, 48, 79, 255);
                case GemColor.COLOR_6:
                    return new Color32(185, 70, 250, 255);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Fixed value, not derived from tile size or orientation.
        /// </summary>
        public static float BoardXOffset
        {
            get { return 11.0f; }
        }
        
        public static float BoardEdgePadding
        {
            get { return _boardEdgePadding; }
        }

        public static int TilesLayer { get { return 13; } }
        public static int GemsLayer { get { return 14; } }
        public static int GameLayer { get { return 15; } }

        public static int GameBorderLayer { get { return 27; } }

        /// <summary>
        /// Sets one bit per layer: 2^13 + 2^14 + 2^15 + 2^27 = 134275072, a mask covering exactly
        /// the tiles, gems, game and border layers.
        /// </summary>
        public static int WholeGameLayerMask {
            get { return (1 << TilesLayer)|(1 << GemsLayer)|(1 << GameLayer)|(1 << GameBorderLayer); }
        }

	    /// <summary>
	    /// Android portrait devices qualify only if height over width is at least 1.7, so 1080 by
	    /// 1920 (≈1.78) shows it and 800 by 1280 (1.6) does not. The five listed older iOS types
	    /// never show it, and every other device does.
	    /// </summary>
	    public static bool ShowFezOwl {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Device)
                {
                    case Match3Device.Type.ANDROID_PORTRAIT:
                        CommonTypes.Size2DInt size = SelfInstantiatingSingleton<DeviceManager>.Instance.GetScreenSize();
                        double aspectRatio = ((double)size.height / (double)size.width);
                        return aspectRatio >= 1.7d;
                    case Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA:
                    case Match3Device.Type.IPHONE_3GS:
                    case Match3Device.Type.IPHONE_4:
                    case Match3Device.Type.IPOD_TOUCH_4:
                    case Match3Device.Type.IPHONE_4S:
                        return false;
                    default:
                      return true;
                }
            }
        }

        /// <summary>
        /// Only the widescreen retina iPhone type yields true; the switch has no other cases, so
        /// every other device reaches return false.
        /// </summary>
        public static bool ZoomOnVolcano {
            get {
                switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Device)
                {
                    case Match3Device.Type.IPHONE_RETINA_WIDESCREEN:
                        return true;
                }
                return false;
            }
        }
    }
}
