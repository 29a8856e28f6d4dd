// Stand-in for the game's scene files: for each scene name the game loads, the root objects and the component class names they carry.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Player {

    static class Scenes {
        class Root {
            public string Name;
            public string Tag;
            public bool Orthographic; // a camera root that the scene sets to orthographic projection
            public string[] Components;
            public Root(string name, params string[] components) { Name = name; Components = components; }
        }

        static Root R(string name, params string[] components) { return new Root(name, components); }
        static Root Tagged(string tag, string name, params string[] components) { return new Root(name, components) { Tag = tag }; }
        static Root MapCameraRoot() { return new Root("MapCamera", "Camera", "MapCamera") { Tag = "MainCamera", Orthographic = true }; }

        // Build order: index 0 is the boot scene.
        static readonly List<KeyValuePair<string, Root[]>> Table = new List<KeyValuePair<string, Root[]>> {
            // A development build's debug views come first; ProgressLog keeps their object across scenes.
            Scene("Bootstrap", R("DebugViews", "ProgressLog", "InGameServiceRequestDebugger"), R("BootstrapController", "BootstrapController"), R("FocusManager", "FocusManager")),
            Scene("MainMenu", R("SceneDependencies", "SceneDependencies"), R("WindowStackSetup", "WindowStackSetup"), R("MainMenuUI_Root", "MainMenuUI_Root")),
            Scene("WindowStack", R("WindowStackController", "WindowStackController"), R("ClickCatcher", "ClickCatcher"),
                R("CameraFader", "CameraFader"), R("NGUITouchFallThrough", "NGUITouchFallThrough")),
            Scene("GameObjectPoolContainer", R("GameObjectPoolContainer", "GameObjectPoolContainer")),
            Scene("Game", R("SceneDependencies", "SceneDependencies"), R("WindowStackSetup", "WindowStackSetup"), Tagged("MainCamera", "Main Camera", "Camera"), R("Match3Controller", "Match3Controller"),
                R("GameViewRoot", "GameViewRoot"), R("InGameBoostHolder", "InGameBoostHolder"), R("MoshlingCollectionRoot", "MoshlingCollectionRoot")),
            Scene("Editor", R("SceneDependencies", "SceneDependencies"), R("WindowStackSetup", "WindowStackSetup"), Tagged("MainCamera", "Main Camera", "Camera"), R("Match3Controller", "Match3Controller"),
                R("GameViewRoot", "GameViewRoot"), R("InGameBoostHolder", "InGameBoostHolder"), R("MoshlingCollectionRoot", "MoshlingCollectionRoot")),
            Scene("WorldMap_Landscape", R("SceneDependencies", "SceneDependencies"), R("WindowStackSetup", "WindowStackSetup"), R("WorldMap", "WorldMap"),
                MapCameraRoot(), R("MapUIRoot", "MapUIRoot"),
                R("MoshlingCollectionRoot", "MoshlingCollectionRoot"), R("FriendStatusRefresh", "FriendStatusRefresh")),
            Scene("WorldMap_Portrait", R("SceneDependencies", "SceneDependencies"), R("WindowStackSetup", "WindowStackSetup"), R("WorldMap", "WorldMap"),
                MapCameraRoot(), R("MapUIRoot", "MapUIRoot"),
                R("MoshlingCollectionRoot", "MoshlingCollectionRoot"), R("FriendStatusRefresh", "FriendStatusRefresh")),
            // QA and developer scenes.
            Scene("QAReplayLauncher", R("QAReplayLauncher", "QAReplayLauncher")),
            Scene("AnalyticsLauncher", R("AnalyticsLauncher", "AnalyticsLauncher")),
            Scene("SmokeTestRunner", R("SmokeTestRunner", "SmokeTestRunner")),
            Scene("StressTestRunner", R("StressTestRunner", "StressTestRunner")),
            Scene("DisabledSmokeTestRunner", R("DisabledSmokeTestRunner", "DisabledSmokeTestRunner")),
            Scene("BoostAnimationTest", R("BoostAnimationTest", "BoostAnimationTest")),
            Scene("GemAnimationTest", R("GemAnimationTest", "GemAnimationTest")),
            Scene("DooberTest", R("WindowStackSetup", "WindowStackSetup"), R("DooberTest", "DooberTest")),
            Scene("MoshlingCollection_Startup", R("SceneDependencies", "SceneDependencies"), R("WindowStackSetup", "WindowStackSetup"),
                R("GameTouchManager", "GameTouchManager"), R("MoshlingCollection_Startup", "MoshlingCollection_Startup"), R("MoshlingCollectionRoot", "MoshlingCollectionRoot")),
        };

        // Area scenes ("Area1", "Area2", ...): the map area (named like the scene), its camera and UI.
        static readonly Regex AreaName = new Regex(@"^Area\d+$");

        static Root[] AreaRoots(string name) {
            return new[] {
                R("SceneDependencies", "SceneDependencies"),
                R("WindowStackSetup", "WindowStackSetup"),
                R(name, "MapArea"), // the game reads the area from this object's name
                MapCameraRoot(),
                R("MapUIRoot", "MapUIRoot"),
                R("MoshlingCollectionRoot", "MoshlingCollectionRoot"),
                R("FriendStatusRefresh", "FriendStatusRefresh"),
                R("HoodooVoodoo", "HoodooVoodoo"), // the tappable easter egg among the decorations
            };
        }

        static KeyValuePair<string, Root[]> Scene(string name, params Root[] roots) { return new KeyValuePair<string, Root[]>(name, roots); }

        public const string First = "Bootstrap";

        public static List<string> BuildOrder() {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, Root[]> s in Table) names.Add(s.Key);
            return names;
        }

        static Root[] Find(string name) {
            foreach (KeyValuePair<string, Root[]> s in Table) if (s.Key == name) return s.Value;
            return AreaName.IsMatch(name ?? "") ? AreaRoots(name) : null;
        }

        public static bool Exists(string name) { return Find(name) != null; }

        public static bool Load(string name) {
            Root[] roots = Find(name);
            if (roots == null) return false;
            foreach (Root r in roots) {
                GameObject go = PlayerHost.CreateSceneRoot(r.Name, r.Components);
                if (r.Tag != null) go.tag = r.Tag;
                if (r.Orthographic) go.GetComponent<Camera>().orthographic = true;
            }
            return true;
        }
    }
}
