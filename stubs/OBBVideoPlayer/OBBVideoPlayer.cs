// Stand-in for the game's Android Java video plugin (com.zensarex.OBBVideoPlayer.VideoPlayer; not available here): plays through the engine's full-screen movie player.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace OBBVideoPlayer {

    static class VideoPlayerPlugin {
        const string JavaClass = "com.zensarex.OBBVideoPlayer.VideoPlayer";

        [ModuleInitializer]
        internal static void Register() {
            AndroidJavaPlugins.Register(JavaClass, CallStatic);
        }

        // playMovie(file, background colour 0xRRGGBB, ..., skip on touch): the movie covers the player until it ends.
        static object CallStatic(string method, object[] args) {
            if (method == "playMovie") {
                int rgb = Convert.ToInt32(args[1]);
                Color background = new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, 1f);
                bool skipOnTouch = args.Length > 4 && Convert.ToBoolean(args[4]);
                Handheld.PlayFullScreenMovie((string)args[0], background, skipOnTouch ? FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
                return null;
            }
            Debug.Log("[Player] " + JavaClass + ".CallStatic " + method + " (no Java here)");
            return null;
        }
    }
}
