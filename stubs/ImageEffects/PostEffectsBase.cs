// Stand-in for the Unity standard-assets image effects base PostEffectsBase (not available here): a device without image effects.
using UnityEngine;

/// <summary>
/// Base of the camera image effects. This device has no image-effect support: CheckSupport
/// answers false, and an effect that finds itself unsupported disables itself.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PostEffectsBase : MonoBehaviour {
    protected bool isSupported = true;

    /// <summary>The shader's material, reusing m when it already has that shader; null without a shader.</summary>
    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create) {
        if (s == null) {
            Debug.Log("[ImageEffects stand-in] missing shader in " + ToString());
            enabled = false;
            return null;
        }
        if (m2Create != null && m2Create.shader == s) {
            return m2Create;
        }
        m2Create = new Material(s);
        m2Create.hideFlags = HideFlags.DontSave;
        return m2Create;
    }

    public virtual bool CheckResources() {
        Debug.LogWarning("[ImageEffects stand-in] CheckResources not overridden in " + ToString());
        return isSupported;
    }

    protected bool CheckSupport(bool needDepth) {
        isSupported = false;
        Debug.Log("[ImageEffects stand-in] " + GetType().Name + ": image effects are not supported on this device");
        return isSupported;
    }

    protected void ReportAutoDisable() {
        Debug.LogWarning("[ImageEffects stand-in] the image effect " + ToString() + " is disabled: not supported on this device");
        enabled = false;
    }
}
