/*
 * Shows a win or lose label and runs the caller's callback. A win activates the object, plays an
 * orientation-specific animation and stores the callback for Animation__EndStageComplete.
 * Animation__Complete deactivates the object. A null callback becomes a no-op, so invoking it
 * never meets null.
 */
using UnityEngine;

public class WinLoseMessage : MonoBehaviour {

	[SerializeField]
	private UILabel _label;

	private System.Action _completeAction;

	private string GetWinAnimation() {
		return DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? "winLose" : "winLose_portrait";
	}

	public void ShowForWin( System.Action completeAction ) {
		gameObject.SetActive( true );
		animation.Play( GetWinAnimation () );
		if (completeAction != null) {
			_completeAction = completeAction;
		} else {
			_completeAction = () => {};
		}
		// The label key is set after the animation has started.
		_label.locaKey = "HUD_YOU_WIN";
	}

	public void ShowForLose( System.Action completeAction ) {
		if (completeAction != null) {
			_completeAction = completeAction;
		} else {
			_completeAction = () => {};
		}
		_label.locaKey = "HUD_YOU_LOSE";
		// A loss neither activates the object nor plays an animation. The callback runs right
		// away.
		Animation__EndStageComplete();
	}

	public void Animation__EndStageComplete() {
		_completeAction();
	}

	public void Animation__Complete() {
		gameObject.SetActive( false );
	}
}
