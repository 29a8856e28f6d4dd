/*
 * Keeps at most one pooled ParticleSystem per FXType for the gem this component sits on, and
 * manages when each one is played, returned and cleaned up. PlayFX fetches a system on first use
 * through JellyFXUtil.GetObjectPoolForType, using the FX type plus the current gem type and
 * colour. It then sets the playback speed, activates and plays the system, and pushes the clipping
 * mask into the system's materials. Every frame Update treats an active system that is no longer
 * playing as finished, returns it to its pool and forgets it. Reset, ChangeGemInfo and Setup
 * return everything using the gem info in effect at that moment, so gem info is only swapped after
 * the reset.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Opencoding.CommandHandlerSystem;
using Match3;

public class JellyFX : MonoBehaviour
{

    /// <summary>
    /// Static, so one value is shared by every JellyFX; the attribute registers it with the command
    /// handler system under the given name.
    /// </summary>
    [CommandHandler(Name="DisableParticles", Description="Disables Particle playback")]
    public static bool DisableParticles { get; set; }
    
    public enum FXType
    {
        EXPLOSION,
        IDLE_SHINE,
        SPECIAL_GEM_FORM,
        STREAK_ACTIVATION,
        BUBBLE_ACTIVATION,
        IDLE,
        RAINBOW_ACTIVATE,
        TRAPPED_CLEAR,
        BLOCK_JELLY_CLEAR,
        FIREWORKS,
        TREASURE,
        SLUDGE_EXPLODE,
        CREEP_SPAWNER_REBUILD,
        GLUMP_HIT

    }

    /// <summary>
    /// Cached once in declaration order; Reset and the clipping-mask update walk this array rather
    /// than the dictionary.
    /// </summary>
    private static FXType[] _fxTypeValues = (FXType[])Enum.GetValues(typeof(FXType));

    // -- | Public Properties
    public FXMaster _FXMasterPrefab;

    /// <summary>
    /// Only read when PlayFX starts a system, so a change reaches systems already playing only when
    /// they are next played.
    /// </summary>
    public float PlayBackSpeed
    {
        get
        {
            return _playBackSpeed;
        }
        set
        {
            _playBackSpeed = value;
        }
    }

    /// <summary>
    /// Gem type and colour pick the pool both when a system is fetched and when it is returned, so
    /// they must match between those two moments or the system goes back to a different pool.
    /// </summary>
    private Match3.GemInfo _gemInfo;
    
    /// <summary>
    /// At most one entry per FX type; an entry lives from its first fetch until Update, Reset or
    /// ResetParticleSystem returns it.
    /// </summary>
    private Dictionary<FXType,ParticleSystem> _particleSystems = new Dictionary<FXType,ParticleSystem>();

    private RenderTexture _clippingMask;
    private float _playBackSpeed = 1f;

    /// <summary>
    /// Scratch list for Update, because removing from the dictionary while enumerating its keys
    /// would throw; it is emptied after every use.
    /// </summary>
    private List<FXType> _removeKeys = new List<FXType>();

    /// <summary>
    /// Stops the system and its children, drops its particles, undoes the vertical-clearer rotation
    /// and returns it to the pool chosen by the current gem info; the dictionary entry is removed
    /// even when no system was held.
    /// </summary>
    private void ResetParticleSystem(FXType fxType)
    {
        ParticleSystem particleSystem = GetParticleSystem(fxType);

        if (particleSystem != null)
        {
            particleSystem.Stop(true);
            particleSystem.Clear();

            ObjectPool objectPool = JellyFXUtil.GetObjectPoolForType(SingletonBehaviour<GameObjectPoolContainer>.Instance,
                                                                     _FXMasterPrefab, 
                                                                     fxType, 
                                                                     _gemInfo.Type, 
                                                                     _gemInfo.Color);

            // GetOrCreateParticleSystemForFXType turned this system 90 degrees about Z; zeroing it
            // keeps the pooled object from carrying that rotation to its next user.
            if (fxType == FXType.STREAK_ACTIVATION && _gemInfo.Type == GemType.VERTICAL_CLEARER)
            {
                particleSystem.transform.localEulerAngles = new Vector3(0,0,0);
            }

            objectPool.ReturnToPool(particleSystem);
        }

        // Remove the FX so a new one will always be found in the pool when requested.
        _particleSystems.Remove(fxType);

    }

    public void Reset()
    {
        foreach (FXType fxType in _fxTypeValues)
        {
            ResetParticleSystem(fxType);
        }
        // remove particle systems that are still dict. but not in the _fxTypeValues
        _particleSystems.Clear();
    }

    /// <summary>
    /// The flag is ignored; this behaves exactly like Reset().
    /// </summary>
    public void Reset(bool trace)
    {
        Reset();
    }

    /// <summary>
    /// Hands every held system back to its pool when this component is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        Reset();
    }

    /// <summary>
    /// Without pulse, a system that is already playing is left running so repeated calls don't
    /// restart it; with pulse it is played again. Clip masks are refreshed after every call, so a
    /// newly fetched system gets the current mask.
    /// </summary>
    public void PlayFX(FXType fxType, bool pulse = false)
    {
        ParticleSystem particleSystem = GetOrCreateParticleSystemForFXType(fxType);

        if (particleSystem != null)
        {
            if (!pulse && particleSystem.isPlaying)
            {
                return;
            }

            particleSystem.SetPlaybackSpeedRecursively(_playBackSpeed);

            // Systems come out of GetOrCreateParticleSystemForFXType inactive; activating here is
            // also what lets Update later treat the system as finished once it stops.
            particleSystem.gameObject.SetActive(true);
            particleSystem.Play();
        }

        UpdateParticleSystemsClippingMasks();
    }

    /// <summary>
    /// The entry is kept, but after Stop the system is active and not playing, so the next Update
    /// returns it to its pool.
    /// </summary>
    public void StopFX(FXType fxType)
    {
        ParticleSystem particleSystem = GetParticleSystem(fxType);

        if (particleSystem != null)
        {
            particleSystem.Stop(true);
        }
    }

    /// <summary>
    /// Re-parents under this object while keeping the world pose, copies this object's layer and
    /// leaves the system inactive; a null input is passed straight back.
    /// </summary>
    private ParticleSystem ParentParticleSystem(ParticleSystem particleSystem)
    {
        if (particleSystem != null)
        {
            particleSystem.transform.SetParentMaintainingTransform(transform);
            particleSystem.gameObject.SetLayerRecursively(gameObject.layer);
            particleSystem.gameObject.SetActive(false);
        }
        return particleSystem;
    }

    /// <summary>
    /// Returns null when no system is held for the type.
    /// </summary>
    private ParticleSystem GetParticleSystem(FXType fxType)
    {
        if (_particleSystems.ContainsKey(fxType))
        {
            return _particleSystems[fxType];
        }
        return null;
    }
    
    /// <summary>
    /// Reuses the held system if there is one. Otherwise it takes one from the pool for the current
    /// gem, parents it here and records it before configuring it. A vertical clearer's streak gets
    /// a 90-degree Z turn. An unsupported type and gem pairing throws inside GetObjectPoolForType
    /// before anything is stored.
    /// </summary>
    private ParticleSystem GetOrCreateParticleSystemForFXType(FXType fxType)
    {
        ParticleSystem particleSystem = GetParticleSystem(fxType);
        
        if (particleSystem == null)
        {
            ObjectPool objectPool = JellyFXUtil.GetObjectPoolForType(SingletonBehaviour<GameObjectPoolContainer>.Instance,
                                                                     _FXMasterPrefab, 
                                                                     fxType, 
                                                                     _gemInfo.Type, 
                                                                     _gemInfo.Color);

            particleSystem = objectPool.GetPooledObjectAndReParent(transform) as ParticleSystem;
            
            _particleSystems[fxType] = particleSystem;

            // Matches this object's layer so the effect renders on the same layer as the gem.
            particleSystem.gameObject.SetLayerRecursively(gameObject.layer);

            if (fxType == FXType.STREAK_ACTIVATION && _gemInfo.Type == GemType.VERTICAL_CLEARER)
            {
                particleSystem.transform.localEulerAngles = new Vector3(0,0,90);
            }
            particleSystem.gameObject.SetActive(false);
        }
        
        return particleSystem;
    }

    #region MonoBehaviour Functions

    /// <summary>
    /// A system counts as finished when it is active but not playing; systems that were fetched but
    /// never played stay inactive and are skipped.
    /// </summary>
    public void Update()
    {
        if (_particleSystems.Count > 0)
        {
            Dictionary<FXType,ParticleSystem>.KeyCollection keys = _particleSystems.Keys;
            
            foreach (FXType key in keys)
            {
                ParticleSystem value = _particleSystems[key];
                
                if (value.gameObject.activeSelf && !value.isPlaying)
                {
                    value.Stop(true);
                    
                    ObjectPool objectPool = JellyFXUtil.GetObjectPoolForType(SingletonBehaviour<GameObjectPoolContainer>.Instance,
                                                                             _FXMasterPrefab, 
                                                                             key, 
                                                                             _gemInfo.Type, 
                                                                             _gemInfo.Color);
                    
                    objectPool.ReturnToPool(value);

                    // The rotation is reset after ReturnToPool here, while ResetParticleSystem
                    // does it before the return.
                    if (key == FXType.STREAK_ACTIVATION && _gemInfo.Type == GemType.VERTICAL_CLEARER)
                    {
                        value.transform.localEulerAngles = new Vector3(0,0,0);
                    }
                    value.gameObject.SetActive(false);

                    // Remove the particle system so nothing auto states
                    _removeKeys.Add(key);
                }
            }

            // Removal happens only after the key loop ends, because changing the dictionary during
            // enumeration throws.
            foreach (FXType key in _removeKeys)
            {
                _particleSystems.Remove(key);
            }

            _removeKeys.Clear();
        }
    }


    /// <summary>
    /// Depth-first over all descendants, setting Z to -90 on every one whose name matches,
    /// including nested matches; the transform passed in is not itself tested.
    /// </summary>
    public void RecusivelyFindAndRotateChildParticleSystem(Transform particleSystemTransform, string systemToRotate)
    {
        foreach (Transform child in particleSystemTransform)
        {
            if (child.gameObject.name == systemToRotate)
            {
                child.localEulerAngles = new Vector3(0,0,-90);
            }
            RecusivelyFindAndRotateChildParticleSystem(child,systemToRotate);
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Resets first, so held systems go back to pools chosen by the old gem type and colour.
    /// </summary>
    public void ChangeGemInfo(Match3.GemInfo gemInfo)
    {
        Reset();
        _gemInfo = gemInfo;
    }

    /// <summary>
    /// Resets before assigning, so anything still held is returned using the old gem type and
    /// colour.
    /// </summary>
    public void Setup(Match3.GemInfo gemInfo)
    {
        Reset();
        this._gemInfo = gemInfo;
    }

    /// <summary>
    /// The mask reaches systems held now; systems fetched later receive it when PlayFX refreshes
    /// the masks.
    /// </summary>
    public void SetClippingMask(RenderTexture clippingMask)
    {
        _clippingMask = clippingMask;
        UpdateParticleSystemsClippingMasks();
    }

    #endregion

    // -- | Private Functions
    private void UpdateParticleSystemsClippingMasks()
    {
        // Walks every FX type and, for each held system, sets the mask on every ParticleSystem in
        // its hierarchy, the root included.
        foreach (FXType fxType in _fxTypeValues)
        {
            if (_particleSystems.ContainsKey(fxType))
            {
                GameObject gameObject = _particleSystems[fxType].gameObject;

                ParticleSystem[] childParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

                foreach (ParticleSystem particleSystem in childParticleSystems)
                {
                    // sharedMaterial changes the material asset itself, so every renderer sharing
                    // that material shows whichever mask was set last.
                    particleSystem.renderer.sharedMaterial.SetTexture("_ClipMask",_clippingMask);
                }
            }
        }
    }
}
