// Stand-in for the Unity engine's Random (engine not available here); backed by System.Random.
using System;

namespace UnityEngine {
    public static class Random {
        static int _seed = Environment.TickCount;
        static System.Random _rng = new System.Random(_seed);

        public static int seed {
            get { return _seed; }
            set { _seed = value; _rng = new System.Random(value); }
        }

        public static void InitState(int seed) { Random.seed = seed; }

        // In [0, 1], both ends included.
        public static float value {
            get { return (float)(_rng.Next() / (double)(int.MaxValue - 1)); }
        }

        // Both ends included.
        public static float Range(float min, float max) {
            return min + (max - min) * value;
        }

        // Upper end excluded; if max < min the result lies in (max, min].
        public static int Range(int min, int max) {
            if (min < max) return _rng.Next(min, max);
            if (min == max) return min;
            return min - _rng.Next(0, min - max);
        }

        public static Vector2 insideUnitCircle {
            get {
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere {
            get {
                float z = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere {
            get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
        }

        public static Quaternion rotation {
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }
    }
}
