using System;
using UnityEngine;

/// <summary>
/// The game's window stack. Like StandardWindowStack, plus the blur: while any window on the stack
/// blurs (or asks to be blurred when covered), the unfocused camera renders the covered windows
/// into a texture shown through the Blur image effect, which fades in; when no such window is left
/// the camera and texture are switched off again.
/// </summary>
public class BlurringWindowStack : UIWindowStack
{
    [Serializable]
    public class BlurSettings
    {
        public float FadeTime = 0.25f;
        public float BlurSize = 3f;
        public int BlurIterations = 2;
        public int Downsample = 1;
    }

    private readonly BlurSettings _settings;
    private bool _blurring;
    private RenderTexture _renderTexture;

    public BlurringWindowStack(BlurSettings settings)
    {
        _settings = settings ?? new BlurSettings();
    }

    // Called from the base constructor, so it must not read this class's fields.
    protected override int GetStartingTopWindowDepth()
    {
        return 100;
    }

    public override void Push(IStackableUIWindow newWindow)
    {
        base.Push(newWindow);
        UpdateBlur();
    }

    public override void Pop(IStackableUIWindow window)
    {
        base.Pop(window);
        UpdateBlur();
    }

    public override void CloseAllWindows()
    {
        base.CloseAllWindows();
        UpdateBlur();
    }

    public bool IsBlurring
    {
        get { return _blurring; }
    }

    private bool AnyWindowBlurs()
    {
        foreach (IStackableUIWindow window in GetRawStack())
        {
            if (window.ShouldUseBlur || window.ShouldForceBlurWhenCoveredByBlurrer)
            {
                return true;
            }
        }
        return false;
    }

    private void UpdateBlur()
    {
        bool blur = AnyWindowBlurs();
        if (blur == _blurring)
        {
            return;
        }
        _blurring = blur;

        WindowStackController controller = SingletonBehaviour<WindowStackController>.Instance;
        if (controller == null || controller._UnfocusedCamera == null)
        {
            return;
        }

        Camera camera = controller._UnfocusedCamera;
        Blur blurEffect = camera.GetComponent<Blur>();
        if (blurEffect != null)
        {
            Go.killAllTweensWithTarget(blurEffect);
        }

        if (blur)
        {
            if (_renderTexture == null)
            {
                int shift = Mathf.Clamp(_settings.Downsample, 0, 2);
                _renderTexture = new RenderTexture(Mathf.Max(1, Screen.width >> shift), Mathf.Max(1, Screen.height >> shift), 16);
            }
            camera.targetTexture = _renderTexture;
            camera.enabled = true;
            if (controller._UnfocusedTexture != null)
            {
                controller._UnfocusedTexture.mainTexture = _renderTexture;
                controller._UnfocusedTexture.gameObject.SetActive(true);
            }
            if (blurEffect != null)
            {
                blurEffect.blurSize = _settings.BlurSize;
                blurEffect.blurIterations = _settings.BlurIterations;
                blurEffect.downsample = _settings.Downsample;
                blurEffect._FadeLevel = 0f;
                blurEffect.enabled = true;
                Go.to(blurEffect, _settings.FadeTime, new GoTweenConfig().floatProp("_FadeLevel", 1f).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
            }
        }
        else
        {
            if (blurEffect != null)
            {
                blurEffect._FadeLevel = 0f;
                blurEffect.enabled = false;
            }
            if (controller._UnfocusedTexture != null)
            {
                controller._UnfocusedTexture.gameObject.SetActive(false);
            }
            camera.enabled = false;
            camera.targetTexture = null;
        }
    }
}
