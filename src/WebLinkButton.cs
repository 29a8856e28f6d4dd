/*
 * Opens the configured link on click. A static lock shared by every instance blocks further link
 * opens for one second of unscaled time, and the instance that took the lock releases it after
 * that wait or when it is disabled.
 */
using System.Collections;
using UnityEngine;

public class WebLinkButton : MonoBehaviour {
    public string _LinkURL;

    public static bool isLocked = false;

    private bool ownsLock = false;

    private void OnDisable() {
        if (ownsLock) {
            isLocked = false;
            ownsLock = false;
        }
    }

    private void Awake() {
        UIEventListener.Get(gameObject).onClick += OpenURL;
    }

    private void OpenURL(GameObject pressed) {
        if (isLocked)
            return;

        isLocked = true;
        ownsLock = true;
        StartCoroutine(Unlock());

        URLUtils.OpenURL(_LinkURL);
    }

    private IEnumerator Unlock() {
        yield return StartCoroutine(DefferredCallbackManager.Instance.TimescaleIndependentWaitForSeconds(1f));
        isLocked = false;
        ownsLock = false;
    }
}
