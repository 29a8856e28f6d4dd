/*
 * Shows a reshuffle or reshuffle-failure message on a HUD object that starts hidden, then hides it
 * after a set delay and runs the caller's callback. Both show methods set the label's localization
 * key and start the same timed coroutine.
 */
using UnityEngine;
using System.Collections;
public class ReshuffleMessageHUDUI : MonoBehaviour
{
    public UILabel _ReshuffleMessage;
    public float _ReshuffleMessageDisplayTime = 1f;
    private void Awake()
    {
        // Starts hidden so the message appears only when a show method is called.
        gameObject.SetActive(false);
    }
    public void ShowReshuffleMessage(System.Action completeCallback)
    {
        gameObject.SetActive(true);
        _ReshuffleMessage.locaKey = "HUD_RESHUFFLE_MESSAGE";
        StartCoroutine(HideShuffleMessageAfterPause(completeCallback));
    }
    public void ShowReshuffleFailedMessage(System.Action completeCallback)
    {
        gameObject.SetActive(true);
        _ReshuffleMessage.locaKey = "HUD_RESHUFFLE_FAILURE";
        StartCoroutine(HideShuffleMessageAfterPause(completeCallback));
    }
    IEnumerator HideShuffleMessageAfterPause(System.Action completeCallback)
    {
        // Waits in scaled game time; with the default of 1, the message stays up about one second.
        yield return new WaitForSeconds(_ReshuffleMessageDisplayTime);
        gameObject.SetActive(false);
        // Runs only after the object is hidden, so the caller resumes with the message gone.
        completeCallback();
    }
}
