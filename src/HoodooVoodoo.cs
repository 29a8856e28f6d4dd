/*
 * Counts clicks, and on every _targetClicks-th click flies a particle effect from a start marker
 * to the original target. When the flight lands, an impact burst plays, and 0.1 seconds later the
 * original and changed objects swap visibility. Each run flips the swap, so the objects alternate
 * between the two looks.
 */
using System.Collections;
using UnityEngine;

public class HoodooVoodoo : MonoBehaviour
{
    [SerializeField]
    private int _targetClicks = 3;

    [SerializeField]
    private GameObject _originalTarget;
    [SerializeField]
    private GameObject _changedTarget;
    [SerializeField]
    private GameObject _particleStart;
    [SerializeField]
    private FlyingParticleEffect _flyingParticleEffect;
    [SerializeField]
    private ParticleSystem _impactSystem;

    private int _clicks;
    private bool _transformed;

    private void Awake()
    {
        _originalTarget.SetActive(true);
        _changedTarget.SetActive(false);

        _flyingParticleEffect.transform.localPosition = _particleStart.transform.localPosition;
        _flyingParticleEffect.gameObject.SetActive(false);

        _impactSystem.gameObject.SetActive(false);
    }

    private void OnClick()
    {
        _clicks++;

        // The counter resets after each run. With the default of 3, clicks 3, 6, 9 and so on
        // trigger it.
        if (_clicks == _targetClicks)
        {
            PlayVoodoo();
            _clicks = 0;
        }
    }

    private void PlayVoodoo()
    {
        _flyingParticleEffect.gameObject.SetActive(true);

        // Converts the world offset into this object's local space by dividing by lossyScale, with
        // z also scaled by 0.75. For example, offset (4,0,8) at scale (2,2,2) becomes (2,0,3).
        Vector3 localStart = _particleStart.transform.position - transform.position;
        localStart.Scale(new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 0.75f / transform.lossyScale.z));

        // The flight always aims at the original target's position, even after the swap.
        Vector3 localTarget = _originalTarget.transform.position - transform.position;
        localTarget.Scale(new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 0.75f / transform.lossyScale.z));

        _impactSystem.transform.localPosition = localTarget;

        _flyingParticleEffect.Fly(localStart, localTarget, 1f, FlightComplete, (FlyingParticleEffect effect) => { });
    }

    private void FlightComplete(FlyingParticleEffect flyingParticleEffect)
    {
        _impactSystem.gameObject.SetActive(true);
        _impactSystem.Play(true);
        StartCoroutine(WaitAndTransform(0.1f));
    }

    private IEnumerator WaitAndTransform(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        // On the first run _transformed is false, so the original hides and the changed object
        // shows. The flag then flips for the next run.
        _originalTarget.SetActive(_transformed);
        _changedTarget.SetActive(!_transformed);

        _transformed = !_transformed;
    }
}
