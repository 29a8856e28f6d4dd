/*
 * Fills one leaderboard row with rank, score, name and picture, and styles it differently when the
 * row's Facebook id matches the stored player. It offers a gift button, or an invite button on a
 * blank row. A gift click sends currency through Facebook, hides the button at once and calls the
 * owner's callback. The button comes back if the dialog result has no request key.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardEntryUI : MonoBehaviour
{
	public UILabel _Rank;

	public UILabel _Name;

	public UILabel _Score;

	public FacebookUITextureLookup _Picture;

	public GameObject _GiftButton;

	public GameObject _PictureBackground;

	public GameObject _RankBackground;

	public string _facebookId;

	public Color32 _meFontColour = Color.black;

	public Color32 _notMeFontColour = Color.white;

	public UISprite _backgroundSprite;

	public GameObject _InviteButton;

	public GameObject _FilledContent;

	public GameObject _EmptyContent;

	public UISprite _LocalPlayerBackground;

	public List<UILabel> _LabelsToRecolour = new List<UILabel>();

	private System.Action _GiftSentAction;

	public void SetupWithData(int rank, int score, string facebookName, string facebookID, bool isLocalPlayer, System.Action OnGiftSent)
	{
		_Rank.FormatFromLocaKey(rank);
		_Score.FormatFromLocaKey(score);
		_Name.FormatFromLocaKey(facebookName);
		_Picture.SetData(facebookID);
		if (_GiftButton != null)
		{
			UIEventListener.Get(_GiftButton).onClick += GiftButtonClicked;
			_GiftSentAction = OnGiftSent;
		}
		_facebookId = facebookID;
		// Styling compares against the stored Facebook user id, while the gift button and the
		// local background use the isLocalPlayer argument, so the two checks are independent.
		bool isStoredPlayer = facebookID == SingletonBehaviour<PlayerData>.Instance.FacebookUserId;
		if (isStoredPlayer)
		{
			if (_backgroundSprite != null)
			{
				_backgroundSprite.spriteName = "LeaderboardPanelYou";
			}
			foreach (UILabel label in _LabelsToRecolour)
			{
				label.color = _meFontColour;
			}
		}
		else
		{
			if (_backgroundSprite != null)
			{
				_backgroundSprite.spriteName = "LeaderboardEntryPanel";
			}
			foreach (UILabel label in _LabelsToRecolour)
			{
				label.color = _notMeFontColour;
			}
		}
		if (_GiftButton != null)
		{
			// Shown only when logged in to the backend, the row is not the local player, and
			// LastCurrencySendTimeStamps.ShowJellyBeenForUser returns true for this id.
			bool active = SingletonBehaviour<BackendServices>.Instance.IsLoggedIn && !isLocalPlayer && SingletonBehaviour<PlayerData>.Instance.LastCurrencySendTimeStamps.ShowJellyBeenForUser(facebookID);
			_GiftButton.gameObject.SetActive(active);
		}
		if (_LocalPlayerBackground != null)
		{
			_LocalPlayerBackground.gameObject.SetActive(isLocalPlayer);
		}
		_FilledContent.SetActive(true);
		_EmptyContent.SetActive(false);
	}

	private void GiftButtonClicked(GameObject go)
	{
		string[] friendIds = new string[1]
		{
			_facebookId
		};
		FacebookUtils.SendCurrencyToFriends(friendIds, false, "leaderboard", OnGiftPopUpClosed);
		HideGiftButton();
		_GiftSentAction();
	}

	private void OnGiftPopUpClosed(FBResult result)
	{
		// The dialog result is read as a JSON object. With no "request" key the gift counts as not
		// sent and the button is shown again.
		Dictionary<string, object> dictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result.Text);
		if (!dictionary.ContainsKey("request"))
		{
			ShowGiftButton();
		}
	}

	private void InviteButtonClicked(GameObject go)
	{
		MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_CURRENCY, "leaderboard_entry_ui", null);
	}

	public void SetupBlank()
	{
		_FilledContent.SetActive(false);
		_EmptyContent.SetActive(true);
		UIEventListener uIEventListener = UIEventListener.Get(_InviteButton);
		// Removing the handler before adding it keeps exactly one handler, however many times the
		// row is made blank.
		uIEventListener.onClick -= InviteButtonClicked;
		uIEventListener.onClick += InviteButtonClicked;
	}

	public void HideGiftButton()
	{
		_GiftButton.gameObject.SetActive(value: false);
	}

	public void ShowGiftButton()
	{
		_GiftButton.gameObject.SetActive(value: true);
	}
}
