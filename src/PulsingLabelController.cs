/*
 * Attached to a UILabel, it shows a growing, fading copy of the label each time the label's value
 * is set with animation. Start creates an "Animation Parent" object under the label's parent,
 * holding a pool of _MaxNumAnimatedLabels PulsingLabel copies and an optional particle.
 * TriggerPulseAnim takes the copy at the front of the pool, restarts it and moves it to the back,
 * so up to that many pulses can overlap.
 */
using System.Collections.Generic;
using UnityEngine;

public class PulsingLabelController : MonoBehaviour
{
    public UILabel _LabelToMimic = null;
    public ParticleSystem _UpdateParticle = null;

	public int _MaxNumAnimatedLabels = 3;
    public float _PulsingEndScale = 3f;
    public float _PulseTime = 1f;

	private ParticleSystem _pulseParticle;

	private GameObject _animationParent = null;

	private List<PulsingLabel> _duplicateLabels;

    void Awake()
    {
        // Replaces any value set in the inspector with this object's own UILabel. Without one,
        // Start returns early and both Format methods do nothing.
        this._LabelToMimic = this.gameObject.GetComponent<UILabel>();
    }

    void Start()
    {
        if(this._LabelToMimic == null)
        {
            return;
        }

        if (this._animationParent == null)
        {
            // The parent is created under the label's parent and on the label's layer, so the
            // copies share the label's layer.
            this._animationParent = new GameObject(this._LabelToMimic.name + " - Animation Parent");
            Transform transformToParentTo = this.transform.parent;
            this._animationParent.transform.SetParentMaintainingTransform(transformToParentTo);
            this._animationParent.SetLayerRecursively(gameObject.layer);
        }

		if (_duplicateLabels == null) {
			_duplicateLabels = new List<PulsingLabel> ();
			for (int i = 0; i < _MaxNumAnimatedLabels; i++) {
                GameObject pulsingLabelGO = new GameObject(string.Format("{0} - PulsingLabel", _LabelToMimic.name));
                PulsingLabel pulsingLabel = pulsingLabelGO.AddComponent<PulsingLabel>();
                pulsingLabelGO.transform.localPosition = _LabelToMimic.transform.localPosition;
                this._duplicateLabels.Add(pulsingLabel);
                // Each copy clones the label with the configured end scale and pulse time.
                pulsingLabel.SetupWithLabel(this._LabelToMimic, this._PulsingEndScale, this._PulseTime);
				
				((PulsingLabel)pulsingLabel).gameObject.transform.SetParentMaintainingTransform(_animationParent.transform);
				((PulsingLabel)pulsingLabel).gameObject.SetLayerRecursively(_animationParent.layer);
				// Copies start deactivated until their first pulse.
				pulsingLabel.Reset ();
			}
		} else {
			foreach (PulsingLabel label in _duplicateLabels) {
				label.Reset ();
			}
		}

		if (this._UpdateParticle != null) {

            this._pulseParticle = (ParticleSystem)GameObject.Instantiate(_UpdateParticle);
            this._pulseParticle.gameObject.transform.SetParentMaintainingTransform(this._animationParent.transform);
            this._pulseParticle.gameObject.SetLayerRecursively(this._animationParent.layer);

            // The particle is placed at the label's local x and y and keeps its own z.
            this._pulseParticle.transform.localPosition = new Vector3(this._LabelToMimic.transform.localPosition.x,
				                                                         this._LabelToMimic.transform.localPosition.y, 
				                                                          _pulseParticle.transform.localPosition.z);
		}
    }

    public void OnDestroy()
    {
        Destroy(this._pulseParticle);
        this._pulseParticle = null;
    }

    public void FormatFromLocaKeyWithAnimation(params object[] args)
    {
        // The label is formatted before the pulse starts, so the copy picks up the new text.
        if (this._LabelToMimic != null)
        {
            this._LabelToMimic.FormatFromLocaKey(args);
			TriggerPulseAnim ();
        }
    }

    /// <summary>
    /// Updates the label without a pulse.
    /// </summary>
    public void FormatFromLocaKey(params object[] args)
    {
        if (this._LabelToMimic != null)
        {
            this._LabelToMimic.FormatFromLocaKey(args);
        }
    }

	private void TriggerPulseAnim()
	{
        if(this._duplicateLabels == null)
        {
            return;
        }

		// Rotates the pool. With [A, B, C], the first call plays A and leaves [B, C, A]; the
		// fourth call reuses A and resets it if it is still running.
		PulsingLabel currentLabel = this._duplicateLabels [0];
		_duplicateLabels.RemoveAt (0);
		currentLabel.Reset ();
		currentLabel.Activate (this._LabelToMimic);
		_duplicateLabels.Add (currentLabel);
        if(_pulseParticle != null)
        {
            _pulseParticle.Play();
        }
    }
}
