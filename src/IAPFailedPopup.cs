/*
 * Popup reporting a failed in-app purchase: Show opens it on the game window stack and fills the
 * localised body text, and the Done button or the Android back button closes it.
 */
using UnityEngine;

[ScenePrefab]
public class IAPFailedPopup : UIWindow<IAPFailedPopup>
{
	public GameObject _DoneButton;
	public UILabel _DescriptionLabel;
	
	protected override void Awake()
	{
		// The click handler is registered before base.Awake runs.
		UIEventListener.Get(_DoneButton).onClick += delegate(GameObject go) { DoneButtonPressed(); };
		
		base.Awake();
	}
	
	public static void Show()
	{
		OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object iapFailedPopup) {
			SingletonBehaviour<IAPFailedPopup>.Instance.Setup();
		}, (a) => {}, () => {});
	}
	
	private void Setup()
	{
		_DescriptionLabel.text = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("IAP_PURCHASE_FAILED_BODY");
	}
	
	private void DoneButtonPressed()
	{
		CloseUIWindow();
	}
	
	public override void AndroidBackButtonPressed()
	{
		CloseUIWindow();
	}
}
