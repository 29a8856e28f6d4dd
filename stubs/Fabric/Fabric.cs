// Stand-in for the Fabric audio middleware (not available here): calls are logged and answered as a device with sound muted.
using UnityEngine;

namespace Fabric {
    public enum EventAction {
        PlaySound,
        StopSound
    }

    public interface ICustomTimer {
        float Get();
    }

    public static class FabricTimer {
        public static ICustomTimer customTimer;
    }

    /// <summary>A group of sounds on the audio prefab; holds its volume.</summary>
    public class GroupComponent : MonoBehaviour {
        public float Volume = 1f;

        public void SetVolume(float volume) {
            Volume = volume;
        }
    }

    /// <summary>Takes every event and plays nothing (sound muted).</summary>
    public class EventManager {
        static readonly EventManager _instance = new EventManager();

        public static EventManager Instance { get { return _instance; } }

        /// <summary>
        /// This stub only logs and returns true, so no sound plays; the real Fabric EventManager
        /// plays or stops the event's audio.
        /// </summary>
        public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject) {
            Debug.Log("[Fabric stand-in] PostEvent " + eventName + " " + eventAction + " (muted)");
            return true;
        }

        public bool SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject) {
            return true;
        }
    }

    public class DynamicMixer {
        public string _currentSwitchedPreset;

        public void AddPreset(string presetName) {
            Debug.Log("[Fabric stand-in] AddPreset " + presetName);
        }

        public void SwitchPreset(string presetName) {
            Debug.Log("[Fabric stand-in] SwitchPreset " + presetName);
            _currentSwitchedPreset = presetName;
        }
    }

    public static class GetDynamicMixer {
        static readonly DynamicMixer _mixer = new DynamicMixer();

        public static DynamicMixer Instance() {
            return _mixer;
        }
    }

    public class FabricManager {
        public void LoadAsset(GameObject asset, string tag) {
            Debug.Log("[Fabric stand-in] LoadAsset " + (asset != null ? asset.name : "null") + " tag " + tag);
        }

        public void UnloadAsset(string tag) {
            Debug.Log("[Fabric stand-in] UnloadAsset tag " + tag);
        }
    }

    public static class GetFabricManager {
        static readonly FabricManager _manager = new FabricManager();

        public static FabricManager Instance() {
            return _manager;
        }
    }
}
