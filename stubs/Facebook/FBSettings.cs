// Stand-in for the Facebook Unity SDK's settings asset FBSettings (SDK not available here).
using UnityEngine;

/// <summary>
/// The settings asset: which of the configured Facebook apps is in use.
/// </summary>
public class FBSettings : ScriptableObject {
    static FBSettings _instance;

    public int SelectedAppIndex { get; private set; }

    public static FBSettings Instance {
        get {
            if (_instance == null) {
                _instance = ScriptableObject.CreateInstance<FBSettings>();
            }
            return _instance;
        }
    }

    public void SetAppIndex(int index) {
        SelectedAppIndex = index;
        Debug.Log("[Facebook stand-in] FBSettings app index " + index);
    }
}
