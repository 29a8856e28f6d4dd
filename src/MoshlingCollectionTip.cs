/*
 * Shows a tip window for a moshling set. ShowForSet opens the window on the game window stack with
 * empty callbacks, then fills the title and description of the open instance with localisation
 * keys built from the set name. For example, a set name of X gives PERMABOOST_X_NAME and
 * PERMABOOST_X_SET_TIP. The OK button closes the window.
 */
using UnityEngine;

public class MoshlingCollectionTip : UIWindow<MoshlingCollectionTip>
{
	public UILabel _Description;

	public UILabel _Title;

	public GameObject _OKButton;

	protected override void Awake()
	{
		UIEventListener.Get(_OKButton).onClick += delegate
		{
			UIWindow<MoshlingCollectionTip>.CloseUIWindow();
		};
		base.Awake();
	}

	public static void ShowForSet(string setName)
	{
		UIWindow<MoshlingCollectionTip>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate
		{
		}, delegate
		{
		}, delegate
		{
		});
		// Setup goes through the singleton after OpenUIWindow, so it relies on that call having
		// made the instance available.
		SingletonBehaviour<MoshlingCollectionTip>.Instance.SetupForSet(setName);
	}

	private void SetupForSet(string setName)
	{
		SetTitleToKey(GetTitleKeyForSet(setName));
		SetDescriptionToKey(GetDescriptionKeyForSet(setName));
	}

	private void SetTitleToKey(string titleKey)
	{
		_Title.FormatFromLocaKey(titleKey);
	}

	private static string GetTitleKeyForSet(string setName)
	{
		return $"PERMABOOST_{setName}_NAME";
	}

	private void SetDescriptionToKey(string descriptionKey)
	{
		_Description.FormatFromLocaKey(descriptionKey);
	}

	private string GetDescriptionKeyForSet(string setName)
	{
		return $"PERMABOOST_{setName}_SET_TIP";
	}
}
