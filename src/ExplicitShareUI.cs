/*
 * Shows a window where a logged-in player can share a story about conquering an island or getting
 * a moshling, with an optional typed message. ShowInMode opens the window on the game window
 * stack. ShowInternal then fills in the title, art, name, date and picture for the chosen mode and
 * wires up the buttons. On share, publish permissions are requested and then read back from the
 * Graph API. A story is published only if both permissions report 1, and every path, including
 * errors, ends by closing the window.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Facebook;
using MiniJSON;

[ScenePrefab]
public class ExplicitShareUI : UIWindow<ExplicitShareUI>
{
	public GameObject _CloseButton;
	public GameObject _ShareButton;
	public UILabel _TitleText;
	public UILabel _NameText;
	public UILabel _DateText;
	public UIInput _BodyText;
	public UISprite _Sprite;
	public FacebookUITextureLookup _OwnFacebookPicture;
	
	private Mode _mode;
	
	/// <summary>
	/// Returns without opening anything when the player is not logged in. The mode and
	/// additionalData are captured by the lambda and applied once the window instance exists.
	/// </summary>
	public static void ShowInMode(Mode mode, object[] additionalData)
	{
		if (!SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
		{
			return;
		}
		
		OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack,
			_ => {},
			explicitShare => ((ExplicitShareUI)explicitShare).ShowInternal(mode, additionalData),
			delegate {});
	}
	
	
	private void ShowInternal(Mode mode, object[] additionalData)
	{
		_mode = mode;
		switch (_mode)
		{
			case Mode.CONQUERED_ISLAND:
				_TitleText.text = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("EXPLICIT_SHARE_CONQUERED_ISLAND_TITLE");
				_Sprite.spriteName = "ConquerAnIsland";
				break;
			
			case Mode.GOT_MOSHLING:
				_TitleText.text = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("EXPLICIT_SHARE_GOT_MOSHLING_TITLE");
				_Sprite.spriteName = "GettingAMoshling";
				break;
		}
		
		// This runs before defaultText is replaced below, so the field is reset to the placeholder
		// from the previous showing and a message typed earlier does not carry over.
		if (_BodyText.text != _BodyText.defaultText)
		{
			_BodyText.text = _BodyText.defaultText;
		}
		
		_NameText.text = SingletonBehaviour<PlayerData>.Instance.PlayerName;
		_DateText.text = DateUtils.GeLocaleDateTimeAsString();
		
		_BodyText.defaultText = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("EXPLICIT_SHARE_ENTER_MESSAGE");
		
		_OwnFacebookPicture.SetData(SingletonBehaviour<PlayerData>.Instance.FacebookUserId, null);
		
		// Assigning onClick replaces the previous handler, so reopening the window does not stack
		// share handlers holding stale additionalData.
		UIEventListener.Get(_CloseButton).onClick =
			_ => CloseUIWindow();
		
		UIEventListener.Get(_ShareButton).onClick =
			_ => HandleShareButtonClick(additionalData);
	}
	
	public override void AndroidBackButtonPressed()
	{
		CloseUIWindow();
	}
	
	void HandleShareButtonClick(object[] additionalData)
	{
		SingletonBehaviour<PlayerData>.Instance.HasPlayerRequestedFacebookPublishPermissions = true;
		
		// Each failure inside the two nested callbacks closes the window at once; only a full
		// success path reaches the publish step.
		FacebookUtils.RequestAdditionalAppPermissions("publish_actions,publish_stream", result =>
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					CloseUIWindow();
					return;
				}
				
				FB.API("/me/permissions", HttpMethod.GET, permissionsResult =>
				{
					if (!string.IsNullOrEmpty(permissionsResult.Error))
					{
						CloseUIWindow();
						return;
					}
					
					try
					{
						var result2 = Json.Deserialize(permissionsResult.Text) as Dictionary<string, object>;
						// Expects the permissions response to hold a data array whose first entry
						// maps permission names to values.
						var data = (List<object>)(result2["data"]);
						var permissions = (Dictionary<string, object>)data[0];
						
						// Both permissions must convert to 1; otherwise nothing is published, but
						// the window still closes below.
						if (Convert.ToInt32(permissions["publish_actions"]) == 1 && Convert.ToInt32(permissions["publish_stream"]) == 1)
						{
							// A body still equal to the localised prompt counts as no message and
							// is sent as an empty string.
							string message = _BodyText.text == SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("EXPLICIT_SHARE_ENTER_MESSAGE") ? string.Empty : _BodyText.text;
							
							switch (_mode)
							{
								case Mode.CONQUERED_ISLAND:
									// additionalData must hold exactly one string, the island
									// name, which is lowercased before publishing; any other
									// length publishes nothing.
									if (additionalData.Length == 1)
									{
										OpenGraphUtils.ExplicitPublishConquerWorldStory(message, (additionalData[0] as string).ToLower());
									}
									break;
								
								case Mode.GOT_MOSHLING:
									if (additionalData.Length == 1)
									{
										OpenGraphUtils.ExplicitPublishRescueMoshlingStory(message, (string)additionalData[0]);
									}
									break;
							}
						}
					}
					catch (Exception e)
					{
						// Malformed JSON, a missing key or a failed cast lands here; the error is
						// only logged and the window still closes.
						Debug.LogError(e.Message);
					}
					
					CloseUIWindow();
				}, null);
			});
	}
	
	public enum Mode
	{
		CONQUERED_ISLAND,
		GOT_MOSHLING,
	}
}
