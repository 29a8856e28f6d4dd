// Stand-in for the Unity engine's LayerMask (engine not available here).
using System;

namespace UnityEngine {
    [Serializable]
    public struct LayerMask {
        int m_Mask;

        // The project's layer table: Unity's built-in layers plus the named ones the game's code uses
        // (UIWindow: "NGUI" = 22, "WindowStackBlurred" = 18).
        static readonly string[] LayerNames = CreateNames();

        /// <summary>
        /// The table is fixed here; Unity reads layer names from the project settings, so any other
        /// name gives -1 and adds no bit in GetMask.
        /// </summary>
        static string[] CreateNames() {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[18] = "WindowStackBlurred";
            names[22] = "NGUI";
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName) {
            if (layerName == null) return -1;
            for (int i = 0; i < LayerNames.Length; i++) {
                if (LayerNames[i] == layerName) return i;
            }
            return -1;
        }

        public static string LayerToName(int layer) {
            if (layer < 0 || layer >= LayerNames.Length) return "";
            return LayerNames[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (string name in layerNames) {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
