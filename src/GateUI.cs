/*
 * Shows the gate window that holds back map progress until the player has enough stars, enough
 * accepted friend tickets, or pays hard currency. Setup picks between a ready-to-unlock view and a
 * locked view offering those three routes; each unlock ends in DoUnlock, which records a score for
 * the gate's level, sends an analytics event, clears all tickets, closes the window and tells the
 * map area the gate was passed. The purchase button's colour is refreshed on setup and whenever
 * the window regains focus.
 */
using UnityEngine;

public class GateUI : UIWindow<GateUI>
{
	public GameObject _AskFriendsButton;

	public GameObject _StarsButton;

	public GameObject _CloseButton;

	public GameObject _PurchaseUnlockButton;

	public UILabel _KeysText;

	public UILabel _StarsText;

	public UILabel _BuyText;

	public UISprite _KeyProgressBar;

	public UISprite _PurchaseUnlockButtonBackground;

	public GameObject _LockedRoot;

	public GameObject _UnlockedRoot;

	public GameObject _UnlockButton;

	public GameObject _UnlockedByStarsLabel;

	public GameObject _UnlockedByKeysLabel;

	private string _levelId = string.Empty;

	private Vector3 _originalProgressBarScale = Vector3.zero;

	private GateDescriptionNode _gateDescriptionNode;

	public static void SetupAndOpen(GateDescriptionNode gateDescriptionNode, string levelId)
	{
		// Opens the window on the game stack; only the setup callback does anything, the other two
		// are empty.
		OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object gateUI)
		{
			((GateUI)gateUI).Setup(gateDescriptionNode, levelId);
		}, delegate
		{
		}, delegate
		{
		});
	}

	private void Setup(GateDescriptionNode gateDescriptionNode, string levelId)
	{
		_gateDescriptionNode = gateDescriptionNode;
		_levelId = levelId;
		int numberOfStars = SingletonBehaviour<PlayerData>.Instance.NumberOfStars;
		int numberOfTickets = SocialGateInviteManager.GetUsersThatWeHaveAcceptedTicketsFrom().Count;
		bool enoughStars = numberOfStars >= gateDescriptionNode.StarsRequired;
		bool enoughTickets = numberOfTickets >= gateDescriptionNode.KeysRequired;
		// When both requirements are met, stars win: the stars label and the "stars" unlock method
		// are used.
		if (enoughTickets || enoughStars)
		{
			ShowReadyToUnlockUI(enoughStars);
		}
		else
		{
			_LockedRoot.SetActive(true);
			_UnlockedRoot.SetActive(false);
			SetupStars(numberOfStars, gateDescriptionNode.StarsRequired);
			SetupAskFriends(numberOfTickets, gateDescriptionNode.KeysRequired);
			SetupPurchaseUnlock(gateDescriptionNode.HardCurrencyRequired);
		}
		UIEventListener.Get(_CloseButton).onClick = delegate
		{
			CloseUIWindow();
		};
		UpdateUnlockButtonColour();
	}

	private void UpdateUnlockButtonColour()
	{
		Currency amount = SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency;
		// Green when the bank holds at least the gate price, for example 40 against a price of 40,
		// yellow otherwise.
		_PurchaseUnlockButtonBackground.spriteName = (amount.Amount >= _gateDescriptionNode.HardCurrencyRequired) ? "Button_Full_Green" : "Button_Full_Yellow";
	}

	public override void OnGainFocus()
	{
		base.OnGainFocus();
		UpdateUnlockButtonColour();
	}

	private void ShowReadyToUnlockUI(bool unlockedByStars)
	{
		_LockedRoot.SetActive(false);
		_UnlockedRoot.SetActive(true);
		if (unlockedByStars)
		{
			_UnlockedByStarsLabel.SetActive(true);
			// Handlers are assigned with =, so each Setup of the same window instance replaces the
			// unlock handler and one click unlocks once.
			UIEventListener.Get(_UnlockButton).onClick = delegate
			{
				DoUnlock("stars");
			};
		}
		else
		{
			_UnlockedByKeysLabel.SetActive(true);
			UIEventListener.Get(_UnlockButton).onClick = delegate
			{
				DoUnlock("tickets");
			};
		}
	}

	private void SetupStars(int currentStars, int starsRequired)
	{
		_StarsText.FormatFromLocaKey(currentStars, starsRequired);
		UIEventListener.Get(_StarsButton).onClick = delegate
		{
			CloseUIWindow();
		};
	}

	private void SetupAskFriends(int currentKeys, int keysRequired)
	{
		_KeysText.FormatFromLocaKey(currentKeys, keysRequired);
		// The unscaled bar size is captured on first use, so a later Setup scales from the
		// original rather than from an already shrunk bar.
		if (_originalProgressBarScale == Vector3.zero)
		{
			_originalProgressBarScale = _KeyProgressBar.transform.localScale;
		}
		Vector3 originalProgressBarScale = _originalProgressBarScale;
		// This branch runs only when tickets are below KeysRequired, so the divisor is at least 1.
		// With 2 of 5 keys the bar is 0.4 of full width; with 0 keys the clamp keeps it at 0.001
		// instead of zero scale.
		float b = (float)currentKeys / (float)keysRequired;
		originalProgressBarScale.x *= Mathf.Clamp(b, 0.001f, 1f);
		_KeyProgressBar.transform.localScale = originalProgressBarScale;
		UIEventListener.Get(_AskFriendsButton).onClick = delegate
		{
			AskFriendsButtonPressed();
		};
	}

	private void SetupPurchaseUnlock(int gateCost)
	{
		_BuyText.FormatFromLocaKey(gateCost);
		UIEventListener.Get(_PurchaseUnlockButton).onClick = delegate
		{
			PurchaseUnlockButtonPressed(gateCost);
		};
	}

	private void AskFriendsButtonPressed()
	{
		LoginRequiredFeatureManager.TryToDoLoginRequiredAction(delegate
		{
			MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_TICKET, string.Empty);
		}, SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("SOCIAL_GATE_ASK_FRIEND_LOGIN_PROMPT"), true);
	}

	private void PurchaseUnlockButtonPressed(int gateCost)
	{
		SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItemWithHardCurrency(gateCost, "gatebypass", delegate
		{
			DoUnlock("iap");
		});
	}

	private void DoUnlock(string unlockMethod)
	{
		// The gate counts as passed through a score registered for stage 1 of its level; tickets
		// are cleared whatever method unlocked it.
		SingletonBehaviour<PlayerData>.Instance.RegisterNewScore(new Stage(_levelId, 1), true);
		SingletonBehaviour<AnalyticManager>.Instance.SendGateUnlockedEvent(_levelId, unlockMethod);
		SocialGateInviteManager.ClearAllTickets();
		CloseUIWindow();
		SingletonBehaviour<MapArea>.Instance.AreaCompletedFromGateUnlock();
	}

	public override void AndroidBackButtonPressed()
	{
		CloseUIWindow();
	}
}
