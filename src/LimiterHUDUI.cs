/*
 * Drives the HUD counter for the turns or time left in a level, and the hero mode particles that
 * fly from that counter to board tiles. Setup chooses the limiter type and which labels show.
 * SetTurnsLeft and SetTimeLeft switch sound presets and set the shown value; turns are stepped
 * toward their target one unit per tick in Update. SetupForHeroMode only records the particle
 * count and timing, the next Update builds the particle pool, and any AnimateFromLimiterToPosition
 * calls made before then are queued and run at that point. ResetForRetry clears this state so the
 * component can be reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonTypes;

public class LimiterHUDUI : MonoBehaviour
{
    public UILabel _DescriptionLabel;
    public UILabel _ValueLabel;
    public PulsingLabelController _valuePulsingLabelController;

    /// <summary>
    /// Total flight-time budget that SetupForHeroMode divides among the particles before clamping
    /// the result into [_MinParticleFlyTime, _MaxParticleFlyTime].
    /// </summary>
    public float _TimeForAllHeroParticle = 4.0f;
    public float _MaxParticleFlyTime = 0.3f;
    public float _MinParticleFlyTime = 0.2f;
    /// <summary>
    /// Minimum number of seconds between single-unit steps of the shown turn value in Update.
    /// </summary>
    public float _TimeBetweenTicks = 0.50f;
    /// <summary>
    /// At or below this shown value Update starts the pulse animation; above it, Update stops the
    /// pulse and restores the label's scale.
    /// </summary>
    public int _NumberOfLastTurns = 5;

    public GameObject _MoveParticle;
    public Animation _LastTurnsAnimation;

    /// <summary>
    /// _targetValue is the latest turn count given to SetTurnsLeft, and _currentValue is what the
    /// label shows. Update moves the shown value toward the target one step per tick.
    /// </summary>
    private int _targetValue;
    private int _currentValue;
    private float _timeOfLastTick = 0;
    /// <summary>
    /// Captured in Awake so that stopping the pulse animation can undo whatever scale the animation
    /// left on the label.
    /// </summary>
    private Vector3 _labelOriginalScale;

    /// <summary>
    /// Built in Update with one particle per fired particle. _currentHeroParticleIndex advances
    /// once per AnimateFromLimiterToPosition call, so each particle is used once until
    /// ResetForRetry or a new hero setup.
    /// </summary>
    private List<ParticleSystem> _heroModeMoveParticles = null;
    private int _heroModeMaxParticles = 0;
    private int _currentHeroParticleIndex = 0;

    /// <summary>
    /// _heroNeedsSetup is set by SetupForHeroMode and consumed by the next Update.
    /// _heroModeInitialised becomes true once the pool exists, and while it is true SetTurnsLeft
    /// and SetTimeLeft stop switching sound presets.
    /// </summary>
    private bool _heroNeedsSetup = false;
    private bool _heroModeInitialised = false;

    private float _timePerParticle = 0.3f;
    /// <summary>
    /// Filled by AddActionWhenHeroModeComplete while the pool does not exist yet; Update runs and
    /// clears these actions.
    /// </summary>
    private List<Action> _heroModeSetupActions = new List<Action>();

    private LevelDescription.LevelLimiterType _levelLimiterType;
    private bool _isBossBattle;

    /// <summary>
    /// Kept so ResetForRetry can destroy tweens that are still in flight.
    /// </summary>
    private List<GoTween> _heroParticleTweens = new List<GoTween>();

    private bool _useLimiterSfx = true;
    
    void Awake()
    {
        _labelOriginalScale = _ValueLabel.transform.localScale;
    }
    
    /// <summary>
    /// Returns hero and counter state to its starting values, including _timePerParticle at 0.3.
    /// The limiter type, boss flag and sound flag stored by Setup are kept.
    /// </summary>
    public void ResetForRetry()
    {
        this._targetValue = 0;
        this._currentValue = 0;
        this._timeOfLastTick = 0;

        this._heroModeMaxParticles = 0;
        this._currentHeroParticleIndex = 0;

        this._heroNeedsSetup = false;
        this._heroModeInitialised = false;
        this._timePerParticle = 0.3f;

        this._heroModeSetupActions.Clear();
        if(_heroModeMoveParticles != null)
        {
            foreach (ParticleSystem particle in this._heroModeMoveParticles)
            {
                // The particles were instantiated in Update, so their game objects are destroyed
                // here; clearing the list alone would leave them in the scene.
                Destroy(particle.gameObject);
            }
            this._heroModeMoveParticles.Clear();
            this._heroModeMoveParticles = null;
        }
        
        foreach (GoTween tween in this._heroParticleTweens)
        {
            if (tween != null)
            {
                tween.destroy();
            }
        }
        this._heroParticleTweens.Clear();
    }
    
    void OnDestroy()
    {
        // Only drops the list reference; this method destroys no particle objects.
        if(_heroModeMoveParticles != null)
        {
            _heroModeMoveParticles.Clear();
            _heroModeMoveParticles = null;
        }
    }
    
    public void Setup(LevelDescription.LevelLimiterType levelLimiterType, bool isBossBattle, bool useLimiterSfx)
    {
        _levelLimiterType = levelLimiterType;
        _isBossBattle = isBossBattle;
        _useLimiterSfx = useLimiterSfx;

        // A Null limiter hides both labels. SetTurnsLeft and SetTimeLeft still switch sound
        // presets for it, but each changes the label only for its own limiter type.
        switch(_levelLimiterType)
        {
            case LevelDescription.LevelLimiterType.Time:
                this._DescriptionLabel.gameObject.SetActive(true);
                this._ValueLabel.gameObject.SetActive(true);
                this._DescriptionLabel.text = LocalisationController.Get("HUD_LIMITER_TIME_LABEL");
                break;
            case LevelDescription.LevelLimiterType.Turns:
                this._DescriptionLabel.gameObject.SetActive(true);
                this._ValueLabel.gameObject.SetActive(true);
                this._DescriptionLabel.text = LocalisationController.Get("HUD_LIMITER_TURNS_LABEL");
                break;
            case LevelDescription.LevelLimiterType.Null:
                this._DescriptionLabel.gameObject.SetActive(false);
                this._ValueLabel.gameObject.SetActive(false);
                break;
        }
    }

    void Update()
    {
        // Moves at most one unit per _TimeBetweenTicks. For example, with the label at 10, a
        // target of 7 and 0.5 s ticks, the label reads 9, 8 and then 7 over about 1.5 s, and each
        // step goes through the pulsing label animation.
        if (Time.time > _timeOfLastTick + _TimeBetweenTicks && _currentValue != _targetValue)
        {
            if (_currentValue < _targetValue)
            {
                _currentValue++;
            }
            else if (_currentValue > _targetValue)
            {
                _currentValue--;
            }

            _valuePulsingLabelController.FormatFromLocaKeyWithAnimation(_currentValue);

            _timeOfLastTick = Time.time;
        }

        if (_currentValue <= _NumberOfLastTurns && !_LastTurnsAnimation.IsPlaying("LabelPulse"))
        {
            _LastTurnsAnimation.Play(GetLabelPulseAnimName());
        }
        else if (_currentValue > _NumberOfLastTurns && _LastTurnsAnimation.IsPlaying("LabelPulse"))
        {
            _LastTurnsAnimation.Stop();
            _ValueLabel.transform.localScale = _labelOriginalScale;
        }
        
        // Deferred pool build requested by SetupForHeroMode; it creates _heroModeMaxParticles
        // copies of _MoveParticle on this object's layer.
        if (_heroNeedsSetup)
        {
            _heroModeMoveParticles = new List<ParticleSystem>();

            for (int i = 0; i < _heroModeMaxParticles; i++)
            {
                GameObject newParticle = (GameObject)Instantiate(this._MoveParticle);
                newParticle.transform.SetParentMaintainingTransform(transform);

                newParticle.SetLayerRecursively(gameObject.layer);

                ParticleSystem particleSystem = newParticle.GetComponent<ParticleSystem>();
                this._heroModeMoveParticles.Add(particleSystem);
            }

            // The index and flags are set before the queued actions run. This lets the actions
            // start from the first particle, and any action added during the loop runs at once
            // instead of changing the list being iterated.
            this._currentHeroParticleIndex = 0;
            this._heroNeedsSetup = false;
            this._heroModeInitialised = true;

            // Run through any actions that had to wait for the hero mode to be created
            foreach (Action action in _heroModeSetupActions)
            {
                action.Invoke();
            }
            this._heroModeSetupActions.Clear();
        }
    }

    /// <summary>
    /// Returns "LabelPulse_portrait" in portrait orientation and "LabelPulse" for every other
    /// orientation.
    /// </summary>
    private string GetLabelPulseAnimName()
    {
        string retStr = "LabelPulse";
        DeviceManager.OrientationType orientation = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation;
        switch (orientation)
        {
            case DeviceManager.OrientationType.PORTRAIT:
                retStr = "LabelPulse_portrait";
                break;
        }

        return retStr;
    }

    /// <summary>
    /// Runs the action now if the pool exists; otherwise it waits for the next Update's pool build.
    /// </summary>
    private void AddActionWhenHeroModeComplete(Action action)
    {
        if (_heroModeInitialised)
        {
            action.Invoke();
        }
        else
        {
            this._heroModeSetupActions.Add(action);
        }
    }

    /// <summary>
    /// For example, 10 particles gives 4.0 / 10 = 0.4 s, which is capped to 0.3. 40 particles gives
    /// 0.1 s, which is raised to 0.2. Clearing _heroModeInitialised makes later animation calls
    /// queue until the new pool is built.
    /// </summary>
    public void SetupForHeroMode(int firingParticleCount)
    {
        this._heroModeMaxParticles = firingParticleCount;
        this._timePerParticle = this._TimeForAllHeroParticle / firingParticleCount;

        this._timePerParticle = Mathf.Min(this._timePerParticle, this._MaxParticleFlyTime);
        this._timePerParticle = Mathf.Max(this._timePerParticle, this._MinParticleFlyTime);

        _heroNeedsSetup = true;
        _heroModeInitialised = false;
    }

    /// <summary>
    /// Each call uses the next pooled particle. When the pool is used up, the method logs an error
    /// and calls completeCallback at once, so the caller still gets its completion.
    /// </summary>
    public void AnimateFromLimiterToPosition(Vector2Int gemPosition, Action completeCallback)
    {
        AddActionWhenHeroModeComplete(() =>
        {
            if (_currentHeroParticleIndex >= _heroModeMoveParticles.Count)
            {
                Debug.LogError("Not enough hero mode particles made");
                completeCallback();
                return;
            }

            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.HERO_LIMITER_DOOBER);

            ParticleSystem moveParticle = this._heroModeMoveParticles[_currentHeroParticleIndex];
            moveParticle.Play();

            // The tile position is converted into this object's space so it can be tweened as a
            // localPosition.
            Vector2 position = SingletonBehaviour<GameVisuals>.Instance._GameHUD.GetTilePositionInThisSpace(gemPosition, this.gameObject);

            // The particle jumps to the value label's world position, then its original local z is
            // restored, so only x and y change.
            float particleZ = moveParticle.gameObject.transform.localPosition.z;

            moveParticle.gameObject.transform.position = this._ValueLabel.transform.position;

            var newLocalPos = moveParticle.gameObject.transform.localPosition;
            newLocalPos.z = particleZ;

            moveParticle.gameObject.transform.localPosition = newLocalPos;

            // The flight lasts _timePerParticle with QuadOut easing. On completion the particle
            // stops emitting and the callback runs if it is non-null.
            GoTween moveTween = Go.to(moveParticle.gameObject.transform, this._timePerParticle, new GoTweenConfig().vector3Prop("localPosition", position).setEaseType(GoEaseType.QuadOut).onComplete((obj) =>
                {
                    moveParticle.Stop();

                    if (completeCallback != null)
                    {
                        completeCallback();
                    }
                }));

            this._heroParticleTweens.Add(moveTween);

            this._currentHeroParticleIndex++;
        });
    }

    /// <summary>
    /// Re-applies the current turn target with showInterimValues false, so the label snaps to the
    /// target and the sound preset is chosen again.
    /// </summary>
    public void HandleGameContinuePurchased()
    {
        if(_levelLimiterType == LevelDescription.LevelLimiterType.Turns)
        {
            SetTurnsLeft(_targetValue, false);
        }
    }

    /// <summary>
    /// Presets change only outside hero mode and before the game ends. Boss battles always use
    /// BOSS. Otherwise 1 turn or fewer uses LAST_TURN, up to 5 uses LAST_5_TURNS (for example, 3
    /// turns), and anything above uses IN_GAME. With limiter sound effects off, the preset is
    /// always IN_GAME.
    /// </summary>
    public void SetTurnsLeft(int turnsLeft, bool showInterimValues)
    {
        if (_heroModeInitialised == false && SingletonBehaviour<Match3Controller>.Instance.GameEnded == false)
        {

            if (_isBossBattle == false)
            {
                if(_useLimiterSfx)
                {
                    if (turnsLeft <= 1)
                    {
                        SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME_LAST_TURN);
                    }
                    else if (turnsLeft <= 5)
                    {
                        SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME_LAST_5_TURNS);
                    }
                    else
                    {
                        SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME);
                    }
                }
                else
                {
                    SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME);
                }
            }
            else
            {
                SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.BOSS);
            }
        }

        if (_levelLimiterType == LevelDescription.LevelLimiterType.Turns)
        {
            _targetValue = turnsLeft;

            // With interim values, Update counts the label toward the target. Without them, the
            // label snaps to the target and pulses once.
            if (showInterimValues == false)
            {
                _currentValue = _targetValue;
                this._valuePulsingLabelController.FormatFromLocaKeyWithAnimation(_currentValue);
            }
        }
    }

    /// <summary>
    /// Uses the same thresholds in seconds, but boss battles leave the preset untouched, and there
    /// is no game-ended check.
    /// </summary>
    public void SetTimeLeft(float time)
    {
        if (_heroModeInitialised == false && _isBossBattle == false)
        {
            if(_useLimiterSfx)
            {
                if (time <= 1.0f)
                {
                    SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME_LAST_TURN);
                }
                else if (time <= 5.0f)
                {
                    SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME_LAST_5_TURNS);
                }
                else
                {
                    SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME);
                }
            }
            else
            {
                SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME);
            }
        }

        if (_levelLimiterType == LevelDescription.LevelLimiterType.Time)
        {
            // Convert.ToInt32 rounds to the nearest integer, with ties going to even, so 4.5 shows
            // 4 and 5.5 shows 6. The label is set directly, without the stepping or pulse used for
            // turns.
            this._ValueLabel.FormatFromLocaKey(Convert.ToInt32(time));
        }
    }
}
