/*
 * Shows the level-failed popup and pauses the game by setting Time.timeScale to 0. It offers to
 * play on for hard currency, retry, free retry or return to the map. ShowForGameMode opens the
 * window, and SetupForFailureType stores the caller's four callbacks, picks the progress message
 * for the level mode, and chooses buttons, art, title and play-on price from the failure type.
 * Each closing button restores the saved time scale and hands the matching callback to
 * WindowCloseCallback before closing. _buttonHasBeenClicked is set when the window loses focus and
 * cleared when it regains focus, and it ignores presses in between.
 */
using System;

using UnityEngine;

using Match3;

[ScenePrefab]
public class GameFailedPopup : UIWindow<GameFailedPopup>
{
	public UILabel _GenericTitleLabel;
	public UILabel _ProgressMessageLabel;
	public UILabel _PlayOnCostLabel;
	public UISprite _PlayOnButtonBackground;
	public GameObject _FreeRetryButton;
	public GameObject _PlayOnButton;
	public GameObject _GiveUpButton;
	public GameObject _RetryButton;
	public GameObject _MapButton;
	public GameObject _PlusMovesIndicator;
	public UILabel _PlusMovesValueLabel;
	public TimescaleIndependentAnimation _GiveUpButtonAnimation;
	public UITexture _GlumpSprite;
	public UITexture _SnoodleSprite;
	public UITexture _SadSnoodleTexture;
	public UITexture _RabidGlumpTexture;

	/// <summary>
	/// Play-on price for the current failure type, set during setup and compared with the player's
	/// hard currency to colour the button. For ReshuffleFailed it is not updated and keeps its
	/// previous value.
	/// </summary>
	private int _costOfTurnsOrTime;

	#region WindowClosingDelegates

	/// <summary>
	/// No-op defaults, so a press before setup invokes an empty action rather than null.
	/// </summary>
	private Action _closeDelegate = () => { };
	private Action _retryDelegate = () => { };
	private Action _freeRetryDelegate = () => { };
	private Action _purchaseDelegate = () => { };

	#endregion

	/// <summary>
	/// Used to ignore additional taps after the player has selected an option
	/// </summary>
	private bool _buttonHasBeenClicked;

	/// <summary>
	/// Time scale in effect before the popup paused the game; it is restored when a button leads
	/// back into play or out of the level.
	/// </summary>
	private float _previousTimescale = 1;

	public override void OnWindowOpen()
	{
		// Captured before zeroing so the pause can be undone. If the popup opens while timeScale
		// is already 0, then 0 is what gets restored.
		_previousTimescale = Time.timeScale;
		OpenSound = SoundManager.SoundType.UI_NEGATIVE;
		_buttonHasBeenClicked = false;
		Time.timeScale = 0; // game failed popup will show - game is over
		
		base.OnWindowOpen();
	}

	public static void ShowForGameMode(IWindowStack stack, GameEndedEvent.FailureType failureType, LevelModeInfo levelModeInfo,
		Action closeDelegate,
		Action purchasedBoostDelegate,
		Action retryDelegate,
		Action freeRetryDelegate)
	{
		// All configuration happens in the first callback passed to OpenUIWindow; the other two
		// are empty.
		OpenUIWindow(stack,
			gameFailedPopup =>
			{
				((GameFailedPopup)gameFailedPopup).SetupForFailureType(failureType, levelModeInfo, closeDelegate, purchasedBoostDelegate, retryDelegate, freeRetryDelegate);
			},
			_ => { },
			() => { });
	}

	private void SetupForFailureType(GameEndedEvent.FailureType failureType, LevelModeInfo levelModeInfo,
		Action closeDelegate,
		Action purchasedBoostDelegate,
		Action retryDelegate,
		Action freeRetryDelegate)
	{
		_buttonHasBeenClicked = false;

		_closeDelegate = closeDelegate;
		_retryDelegate = retryDelegate;
		_freeRetryDelegate = freeRetryDelegate;
		_purchaseDelegate = purchasedBoostDelegate;

		LevelFailedMessage levelFailedMessage;
		// Each level mode maps to its own message class, and Harvest levels use
		// BossLevelFailedMessage. Any other mode throws before any button visibility is changed.
		switch (levelModeInfo.LevelModeType)
		{
			case LevelDescription.LevelModeType.Clear:
				levelFailedMessage = new ClearLevelFailedMessage((Match3.ClearLevelModeInfo)levelModeInfo);
				break;
			case LevelDescription.LevelModeType.Harvest:
				levelFailedMessage = new BossLevelFailedMessage((Match3.HarvestLevelModeInfo)levelModeInfo);
				break;
			case LevelDescription.LevelModeType.Home:
				levelFailedMessage = new HomeLevelFailedMessage((HomeLevelModeInfo)levelModeInfo);
				break;
			case LevelDescription.LevelModeType.Dig:
				levelFailedMessage = new DigLevelFailedMessage((Match3.DigLevelModeInfo)levelModeInfo);
				break;
			case LevelDescription.LevelModeType.Drop:
				levelFailedMessage = new DropLevelFailedMessage((Match3.DropLevelModeInfo)levelModeInfo);
				break;
			case LevelDescription.LevelModeType.SuperMerge:
				levelFailedMessage = new SuperMergeLevelFailedMessage((Match3.SuperMergeLevelModeInfo)levelModeInfo);
				break;
			case LevelDescription.LevelModeType.Score:
				levelFailedMessage = new ScoreLevelFailedMessage((Match3.ScoreLevelModeInfo)levelModeInfo);
				break;
			default:
				throw new InvalidOperationException(string.Format("Unsupported level mode type {0}", levelModeInfo.LevelModeType));
		}

		// ReshuffleFailed is the only type with a free retry: it shows the free retry button and
		// hides play-on and give-up. Retry and map stay hidden in every case until give-up is
		// pressed.
		bool showFreeRetryButton = failureType == GameEndedEvent.FailureType.ReshuffleFailed;
		bool showPlusMovesIndicator = failureType == GameEndedEvent.FailureType.OutOfMoves;

		_FreeRetryButton.SetActive(showFreeRetryButton);
		_PlayOnButton.SetActive(!showFreeRetryButton);
		_GiveUpButton.SetActive(!showFreeRetryButton);
		_RetryButton.SetActive(false);
		_MapButton.SetActive(false);
		_PlusMovesIndicator.SetActive(showPlusMovesIndicator);

		if (showPlusMovesIndicator)
		{
			// The plus-moves badge shows the same extra-turn pack size that a PlayOnTurns purchase
			// awards.
			int movesAmount = SingletonBehaviour<IAPManager>.Instance.IAPManagerSettings.ExtraTurnBoostPackQuantity;
			_PlusMovesValueLabel.FormatFromLocaKey(movesAmount);
		}

		// Every type except GlumpReachedMoshling shows the snoodle art with the generic title, and
		// BossWon additionally hides play-on. None throws, but only after the buttons above have
		// already been set.
		switch (failureType)
		{
			case GameEndedEvent.FailureType.OutOfTime:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.ReshuffleFailed:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.OutOfMoves:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.BossWon:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				_PlayOnButton.gameObject.SetActive(false);
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.GlumpReachedMoshling:
				_SnoodleSprite.gameObject.SetActive(false);
				_GlumpSprite.gameObject.SetActive(true);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_GLUMP_TITLE";
				_SadSnoodleTexture.enabled = false;
				_RabidGlumpTexture.enabled = true;
				break;
			
			case GameEndedEvent.FailureType.CreepDestroyedMoshling:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.CreepDestroyedJellypeno:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.CreepDestroyedDroppable:
				_SnoodleSprite.gameObject.SetActive(true);
				_GlumpSprite.gameObject.SetActive(false);
				_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
				_SadSnoodleTexture.enabled = true;
				_RabidGlumpTexture.enabled = false;
				break;
			
			case GameEndedEvent.FailureType.None:
				throw new InvalidOperationException("Game Failed Popup is being setup with failure type None, which means the player shouldn't see this");
		}

		// Handlers are assigned rather than added, so reusing the window replaces the handlers
		// bound to the previous failure type.
		UIEventListener.Get(_MapButton).onClick = go => { MapButtonPressed(); };
		UIEventListener.Get(_FreeRetryButton).onClick = go => FreeRetryButtonPressed(failureType);
		UIEventListener.Get(_PlayOnButton).onClick = go => { PlayOnButtonPressed(failureType); };
		UIEventListener.Get(_RetryButton).onClick = go => { RetryButtonPressed(); };
		UIEventListener.Get(_GiveUpButton).onClick = go => { GiveUpButtonPressed(); };

		levelFailedMessage.ApplyEndOfLevelProgressMessage(_ProgressMessageLabel);
		_ProgressMessageLabel.gameObject.SetActive(true);

		// ReshuffleFailed has no play-on. For other types the price is looked up once here and
		// then reused by UpdateButtonColour on each focus gain.
		if (failureType != GameEndedEvent.FailureType.ReshuffleFailed)
		{
			InGameCurrencyItemPurchaser.PurchaseType purchaseType = GetPurchaseTypeForFailureType(failureType);
			_costOfTurnsOrTime = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(purchaseType);
			_PlayOnCostLabel.FormatFromLocaKey(_costOfTurnsOrTime);
		}
	}

	/// <summary>
	/// Maps a failure type to the item bought to continue; for example, OutOfMoves gives
	/// PlayOnTurns and GlumpReachedMoshling gives Deglump. Types with no mapping throw, so callers
	/// must only pass types that can play on.
	/// </summary>
	private InGameCurrencyItemPurchaser.PurchaseType GetPurchaseTypeForFailureType(GameEndedEvent.FailureType failureType)
	{
		InGameCurrencyItemPurchaser.PurchaseType purchaseType;

		switch (failureType)
		{
			case GameEndedEvent.FailureType.OutOfMoves:
				purchaseType = InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns;
				break;
			case GameEndedEvent.FailureType.OutOfTime:
				purchaseType = InGameCurrencyItemPurchaser.PurchaseType.PlayOnTime;
				break;
			case GameEndedEvent.FailureType.GlumpReachedMoshling:
				purchaseType = InGameCurrencyItemPurchaser.PurchaseType.Deglump;
				break;
			case GameEndedEvent.FailureType.CreepDestroyedJellypeno:
				purchaseType = InGameCurrencyItemPurchaser.PurchaseType.DesludgeJellybeno;
				break;
			case GameEndedEvent.FailureType.CreepDestroyedMoshling:
				purchaseType = InGameCurrencyItemPurchaser.PurchaseType.DesludgeMoshling;
				break;
			case GameEndedEvent.FailureType.CreepDestroyedDroppable:
				purchaseType = InGameCurrencyItemPurchaser.PurchaseType.DesludgeDroppable;
				break;
			default:
				throw new InvalidOperationException("Trying to Play On for an invalid failure type: " + failureType);
		}

		return purchaseType;
	}

	/// <summary>
	/// Also reached from the Android back button. It hands over the close callback, so leaving the
	/// level is left to the caller.
	/// </summary>
	private void MapButtonPressed()
	{
		if (_buttonHasBeenClicked) { return; }

		Time.timeScale = _previousTimescale;
		WindowCloseCallback = _closeDelegate;
		CloseUIWindow();
	}

	private void RetryButtonPressed()
	{
		if (_buttonHasBeenClicked) { return; }

		// With at least one life, the retry callback is set and the window closes. With none, the
		// window stays open and a life purchase is offered, which refills lives on success. The
		// time scale is restored in both branches.
		if (SingletonBehaviour<PlayerData>.Instance.NumberOfLives > 0)
		{
			WindowCloseCallback = _retryDelegate;
			CloseUIWindow();
		}
		else
		{
			BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), () =>
			{
				SingletonBehaviour<PlayerData>.Instance.RefillLives();
			});
		}
		
		Time.timeScale = _previousTimescale;
	}

	/// <summary>
	/// failureType is unused here; the free retry only restores time and closes with the free retry
	/// callback.
	/// </summary>
	private void FreeRetryButtonPressed(GameEndedEvent.FailureType failureType)
	{
		if (_buttonHasBeenClicked) { return; }

		Time.timeScale = _previousTimescale;
		WindowCloseCallback = _freeRetryDelegate;
		CloseUIWindow();
	}

	private void PlayOnButtonPressed(GameEndedEvent.FailureType failureType)
	{
		if (_buttonHasBeenClicked) { return; }

		InGameCurrencyItemPurchaser.PurchaseType purchaseType = GetPurchaseTypeForFailureType(failureType);
		
		// Make the purchase which will handle the hard currency spending system as well as
		// showing a 'no currency' UI if appropriate (which is why there's no conditional).
		// Anything that needs to happen after a successful purchase should
		// should be in the callback.
		SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItem(
			purchaseType,
			() =>
			{
				switch (purchaseType)
				{
					// The action depends on what the purchase type is, so set specific
					// callbacks for each.
					case InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns:
						SingletonBehaviour<Match3Controller>.Instance.ModelInterface.AwardExtraTurns(
							SingletonBehaviour<IAPManager>.Instance.IAPManagerSettings.ExtraTurnBoostPackQuantity);
						break;
					
					case InGameCurrencyItemPurchaser.PurchaseType.PlayOnTime:
						SingletonBehaviour<Match3Controller>.Instance.ModelInterface.AwardExtraTime(
							SingletonBehaviour<IAPManager>.Instance.IAPManagerSettings.ExtraTimeBoostPackQuantity,
							false);
						break;

					// Removing the glump or sludge alone may leave the player without moves, so
					// each of these cases follows with an emergency turn top-up.
					case InGameCurrencyItemPurchaser.PurchaseType.Deglump:
						SingletonBehaviour<Match3Controller>.Instance.ModelInterface.DeglumpMoshling();
						AddExtraTurnsIfPlayerHasNone();
						break;
					
					case InGameCurrencyItemPurchaser.PurchaseType.DesludgeMoshling:
						SingletonBehaviour<Match3Controller>.Instance.ModelInterface.DesludgeMoshling();
						AddExtraTurnsIfPlayerHasNone();
						break;
					
					case InGameCurrencyItemPurchaser.PurchaseType.DesludgeJellybeno:
						SingletonBehaviour<Match3Controller>.Instance.ModelInterface.DesludgeJellybeno();
						AddExtraTurnsIfPlayerHasNone();
						break;
					case InGameCurrencyItemPurchaser.PurchaseType.DesludgeDroppable:
						SingletonBehaviour<Match3Controller>.Instance.ModelInterface.DesludgeDroppable();
						AddExtraTurnsIfPlayerHasNone();
						break;
				} // switch(purchaseType)


				// re-enable the timescale so the level continues
				Time.timeScale = _previousTimescale;

				// Analytics get the purchased item together with the current play's id.
				SingletonBehaviour<AnalyticManager>.Instance.SendContinueUsedInfo(purchaseType, Match3Controller.PlayUUID);
				
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_POSITIVE);
				// Uses += so any callback already set is kept, unlike the other buttons, which
				// replace it with =.
				WindowCloseCallback += _purchaseDelegate;
				CloseUIWindow();
			});
	}

	/// <summary>
	/// Swaps play-on and give-up for retry and map and plays the transition animation. The window
	/// stays open and the game stays paused.
	/// </summary>
	private void GiveUpButtonPressed()
	{
		_PlayOnButton.SetActive(false);
		_GiveUpButton.SetActive(false);
		_RetryButton.SetActive(true);
		_MapButton.SetActive(true);
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
		_GiveUpButtonAnimation.Play("GiveUpButtons");
	}

	/// <summary>
	/// Clears the tap lock when the window regains focus and refreshes the price colour, since the
	/// hard currency balance may have changed while another window was on top.
	/// </summary>
	public override void OnGainFocus()
	{
		base.OnGainFocus();
		_buttonHasBeenClicked = false;

		UpdateButtonColour();
	}

	private void UpdateButtonColour()
	{
		int hard = SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount;

		// Green when the player can afford play-on, yellow otherwise. For example, 10 hard
		// currency against a price of 12 gives yellow, and 12 against 12 gives green.
		if (hard >= _costOfTurnsOrTime)
		{
			_PlayOnButtonBackground.spriteName = "Button_Full_Green";
		}
		else
		{
			_PlayOnButtonBackground.spriteName = "Button_Full_Yellow";
		}
	}

	public override void OnLoseFocus()
	{
		// Ignores button presses while another window has focus over this one.
		_buttonHasBeenClicked = true;
	}

	private void AddExtraTurnsIfPlayerHasNone()
	{
		// A TurnsRemaining value of 1 or fewer counts as out of moves and triggers the emergency
		// extra-turns award.
		if (SingletonBehaviour<GameVisuals>.Instance._GameHUD.TurnsRemaining <= 1)
		{
			SingletonBehaviour<Match3Controller>.Instance.ModelInterface.AwardExtraTurns(SingletonBehaviour<IAPManager>.Instance.IAPManagerSettings.EmergencyExtraTurnsQuantity);
		}
	}

	public override void AndroidBackButtonPressed()
	{
		// Back behaves exactly like the map button, including the tap lock check and restoring the
		// time scale.
		MapButtonPressed();
	}
}
