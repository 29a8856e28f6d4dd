/*
 * Plays the volcano intro animation and handles the Anim__ callbacks, which play the explosion
 * effect, play the volcano sound and invoke the completion action given to ShowIntro. Awake
 * creates one explosion effect from the prefab under the explosion root. ResetForRetry stops the
 * animation and clears that effect.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(UITexture))]
public class VolcanoIntro : MonoBehaviour
{
    public float _FallTime = 0.5f;

    public float _MinDelayBetweenFalls = 0.001f;
    public float _MaxDelayBetweenFalls = 1.5f;

	public string _animName = "VolcanoIntro";

    private UITexture _BGTexture;
    private Animation _Animation;
    public GameObject _ExplosionRoot;
    public ParticleSystem _ExplosionFXPrefab;
    private ParticleSystem _ExplosionFX;
    
    /// <summary>
    /// A no-op by default. ShowIntro keeps the previous action when it is given null, so a later
    /// completion can invoke an earlier caller's action.
    /// </summary>
    private System.Action IntroComplete = () =>{};

    private void Awake()
    {
        _BGTexture = GetComponent<UITexture>();
        _Animation = GetComponent<Animation>();
        
        // Created once per component and reused for every play and reset.
        _ExplosionFX = (ParticleSystem) Object.Instantiate(_ExplosionFXPrefab);
        _ExplosionFX.transform.SetParentMaintainingTransform(_ExplosionRoot.transform);
        _ExplosionFX.gameObject.SetLayerRecursively(_ExplosionRoot.layer);
    }

    public void ResetForRetry()
    {
        if (_Animation != null)
        {
            _Animation.Stop();
        }
        if (_ExplosionFX != null)
        {
            // Passing true also stops and clears the child particle systems.
            _ExplosionFX.Stop(true);
            _ExplosionFX.Clear(true);
        }
    }
    
	public Animation VolcanoAnimation
	{
		get { return _Animation; }
	}

    public UITexture BGTexture
    {
        get { return _BGTexture; }
    }
    
    public void ShowIntro(System.Action completeAction)
    {
        if(completeAction != null)
        {
            IntroComplete = completeAction;
        }

        _Animation.Play(_animName);
    }
    
    #region Anim Callbacks

    public void Anim__FireVolcano()
    {
        _ExplosionFX.Play();
    }

    public void Anim__AnimationComplete()
    {
        IntroComplete();
    }

    public void Anim__PlayVolcanoSound()
    {
        SoundManager.Instance.PlaySound(SoundManager.SoundType.VOLCANO_SOUND);
    }

    #endregion
}
