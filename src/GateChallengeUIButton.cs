/*
 * Shows one of three sprites for the on, off and complete states of a gate challenge button. Only
 * the on state enables the collider, so only that state can receive touches.
 */
using UnityEngine;

public class GateChallengeUIButton : MonoBehaviour
{
    [SerializeField]
    private UISprite _OnSprite;

    [SerializeField]
    private UISprite _OffSprite;

    [SerializeField]
    private UISprite _CompleteSprite;

    public void ToggleOn()
    {
        _OnSprite.gameObject.SetActive(true);
        _OffSprite.gameObject.SetActive(false);
        this._CompleteSprite.gameObject.SetActive(false);
        collider.enabled = true;
    }

    public void ToggleOff()
    {
        _OnSprite.gameObject.SetActive(false);
        _OffSprite.gameObject.SetActive(true);
        this._CompleteSprite.gameObject.SetActive(false);
        collider.enabled = false;
    }

    public void ToggleComplete()
    {
        _OnSprite.gameObject.SetActive(false);
        _OffSprite.gameObject.SetActive(false);
        this._CompleteSprite.gameObject.SetActive(true);
        collider.enabled = false;
    }
}
