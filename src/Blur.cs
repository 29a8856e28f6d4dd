/*
 * Holds the settings and materials for a camera blur image effect. CheckResources turns the blur
 * shader into a per-instance material and, when the base class reports no support, asks it to
 * auto-disable the effect. A fade material is built lazily and shared by all instances through a
 * static field. OnDisable destroys only the per-instance blur material.
 */
using UnityEngine;

/**
 * Copy of Unity 3.5 Standard Assets Blur Filter for Comparison
 */
[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Blur/Blur (Optimized)")]
[RequireComponent(typeof(Camera))]
public class Blur : PostEffectsBase
{	
	public enum BlurType
	{
		StandardGauss = 0,
		SgxGauss = 1,
	}
	
	public BlurType blurType;

    public Shader blurShader;
    private Material blurMaterial = null;

    public Shader _LerpableFadeShader;
    private static Material fadeMaterial = null; 

    /// <summary>
    /// Built on first read from _LerpableFadeShader and cached in the static field, so later
    /// instances reuse it. HideAndDontSave keeps the material and its shader out of the hierarchy
    /// and out of saved scenes.
    /// </summary>
    protected Material FadeMaterial
    {
        get
        {
            if(fadeMaterial == null)
            {
                fadeMaterial = new Material(_LerpableFadeShader);
                fadeMaterial.hideFlags = HideFlags.HideAndDontSave;
                fadeMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
            }//if
            return fadeMaterial;
        }//get
    }//end
	
	[Range(0.0f, 2.0f)]
	public int downsample = 1;
	
	[Range(0.0f, 10.0f)]
	public float blurSize = 3.0f;

	[Range(1, 4)]
	public int blurIterations = 2;

    [Range(0.0f, 1.0f)]
    public float _FadeLevel = 1f;
    	
	/// <summary>
	/// Passes the current material in and keeps whatever CheckShaderAndCreateMaterial returns, then
	/// returns the base class support flag.
	/// </summary>
	bool CheckResources ()
    {
		CheckSupport (false);
		
		blurMaterial = CheckShaderAndCreateMaterial (blurShader, blurMaterial);
		
		if (!isSupported)
			ReportAutoDisable ();
		return isSupported;
	}

	void OnDisable ()
    {
		if (blurMaterial)
			DestroyImmediate (blurMaterial);
	}
}
