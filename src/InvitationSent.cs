/*
 * Opens a blurred confirmation window on the game window stack. Setup wires its continue button to
 * close the window, and the other two callbacks do nothing.
 */
using UnityEngine;

public class InvitationSent : UIWindow<InvitationSent> {
	
	public static void SetupAndOpen()
	{
		UIWindow<InvitationSent>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, invitationSent =>
		                                      {
			((InvitationSent)invitationSent).Setup();
		},
		a => {},
		() => {});
	}
	
	void Setup() {
		UIEventListener.Get( continueButton ).onClick = delegate(GameObject go){
			UIWindow<InvitationSent>.CloseUIWindow();
		};
	}
	
	public GameObject continueButton;
	public override bool ShouldUseBlur {
		get {
			return true;
		}
	}
}
