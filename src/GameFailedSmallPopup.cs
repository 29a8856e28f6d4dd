/*
 * Shows the small "level failed" popup and turns its button presses into game actions.
 * ShowForGameMode opens the window, and SetupForFailureType stores the caller's callbacks and
 * picks the visible buttons, title, artwork and progress message. It also looks up the play-on
 * price. OnWindowOpen saves Time.timeScale and pauses the game. Each exit path either restores
 * that scale or passes it on to RetryPopup. OnLoseFocus and OnGainFocus toggle a flag that makes
 * the free-retry and play-on handlers ignore clicks while the popup is not focused.
 */
using System;
using UnityEngine;
using Match3;

[ScenePrefab]
public class GameFailedSmallPopup : UIWindow<GameFailedSmallPopup>
{
	public UILabel _GenericTitleLabel;
	public UILabel _ProgressMessageLabel;
	public UILabel _PlayOnCostLabel;
	public UISprite _PlayOnButtonBackground;
	public GameObject _FreeRetryButton;
	public GameObject _PlayOnButton;
	public GameObject _CloseButton;
	public UITexture _SadSnoodleTexture;
	public UITexture _RabidGlumpTexture;

	/// <summary>
	/// Callbacks start as no-ops so closing never invokes null before SetupForFailureType replaces
	/// them.
	/// </summary>
	private Action _closeDelegate = () => {};
	private Action _retryDelegate = () => {};
	private Action _freeRetryDelegate = () => {};
	private Action _purchaseDelegate = () => {};
	private GameEndedEvent.FailureType _failureType;
	private LevelModeInfo _levelModeInfo;
	/// <summary>
	/// Set only for failure types other than ReshuffleFailed; otherwise it keeps its last value (0
	/// before any setup), which UpdateButtonColour still compares against.
	/// </summary>
	private int _costOfTurnsOrTime;
	private bool _buttonHasBeenClicked = false;
	/// <summary>
	/// Captured on open so the game can resume at whatever speed it had, not a fixed 1.
	/// </summary>
	private float _previousTimescale = 1f;

	public override void OnWindowOpen()
	{
		// Must be read before the next line's pause, or the saved value would be 0.
		_previousTimescale = Time.timeScale;
		OpenSound = SoundManager.SoundType.UI_NEGATIVE;
		_buttonHasBeenClicked = false;
		Time.timeScale = 0;
		base.OnWindowOpen();
	}

	public static void ShowForGameMode(IWindowStack stack, GameEndedEvent.FailureType failureType, LevelModeInfo levelModeInfo, Action closeDelegate, Action purchasedBoostDelegate, Action retryDelegate, Action freeRetryDelegate)
	{
		// The first lambda configures the new window instance; the other two callbacks are handed
		// no-ops.
		OpenUIWindow(stack, gameFailedPopup => ((GameFailedSmallPopup)gameFailedPopup).SetupForFailureType(
			failureType, levelModeInfo, closeDelegate, purchasedBoostDelegate, retryDelegate, freeRetryDelegate
		), x => { }, () => {});
	}

	private void SetupForFailureType(GameEndedEvent.FailureType failureType, LevelModeInfo levelModeInfo, Action closeDelegate, Action purchasedBoostDelegate, Action retryDelegate, Action freeRetryDelegate)
	{
		_failureType = failureType;
		_levelModeInfo = levelModeInfo;
		_buttonHasBeenClicked = false;
		_closeDelegate = closeDelegate;
		_retryDelegate = retryDelegate;
		_freeRetryDelegate = freeRetryDelegate;
		_purchaseDelegate = purchasedBoostDelegate;

		LevelFailedMessage endOfLevelMessageProvider = null;

		// Each level mode gets its own message provider, cast to the matching mode info; a mode
		// outside this list throws before any button or label is touched.
		switch(levelModeInfo.LevelModeType)
		{
		case LevelDescription.LevelModeType.Clear:
			endOfLevelMessageProvider = new ClearLevelFailedMessage((ClearLevelModeInfo)levelModeInfo);
			break;
		case LevelDescription.LevelModeType.Harvest:
			endOfLevelMessageProvider = new BossLevelFailedMessage((HarvestLevelModeInfo)levelModeInfo);
			break;
		case LevelDescription.LevelModeType.Home:
			endOfLevelMessageProvider = new HomeLevelFailedMessage((HomeLevelModeInfo)levelModeInfo);
			break;
		case LevelDescription.LevelModeType.Dig:
			endOfLevelMessageProvider = new DigLevelFailedMessage((DigLevelModeInfo)levelModeInfo);
			break;
		case LevelDescription.LevelModeType.Drop:
			endOfLevelMessageProvider = new DropLevelFailedMessage((DropLevelModeInfo)levelModeInfo);
			break;
		case LevelDescription.LevelModeType.SuperMerge:
			endOfLevelMessageProvider = new SuperMergeLevelFailedMessage((SuperMergeLevelModeInfo)levelModeInfo);
			break;
		case LevelDescription.LevelModeType.Score:
			endOfLevelMessageProvider = new ScoreLevelFailedMessage((ScoreLevelModeInfo)levelModeInfo);
			break;
		default:
			throw new InvalidOperationException( string.Format("Unsupported level mode type {0}", levelModeInfo.LevelModeType));
		}
		// A failed reshuffle offers only a free retry, so play-on and close are hidden; every
		// other failure shows play-on and close instead.
		bool hasFreeRetryButton = failureType == GameEndedEvent.FailureType.ReshuffleFailed;
		_FreeRetryButton.SetActive(hasFreeRetryButton);
		_PlayOnButton.SetActive(!hasFreeRetryButton);
		_CloseButton.SetActive(!hasFreeRetryButton);

		switch(failureType)
		{
		case GameEndedEvent.FailureType.OutOfTime:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.ReshuffleFailed:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.OutOfMoves:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.BossWon:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			// Runs after the button visibility set above, so it hides play-on for a boss win even
			// though it was just enabled.
			_PlayOnButton.gameObject.SetActive(false);
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.GlumpReachedMoshling:
			// The only case with its own title key and the glump artwork; every other listed case
			// uses the generic title and the sad texture.
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_GLUMP_TITLE";
			_SadSnoodleTexture.enabled = false;
			_RabidGlumpTexture.enabled = true;
			break;
		case GameEndedEvent.FailureType.CreepDestroyedMoshling:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.CreepDestroyedJellypeno:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.CreepDestroyedDroppable:
			_GenericTitleLabel.locaKey = "GAME_MODE_FAILED_TITLE";
			_SadSnoodleTexture.enabled = true;
			_RabidGlumpTexture.enabled = false;
			break;
		case GameEndedEvent.FailureType.None:
			throw new InvalidOperationException("Game Failed Popup is being setup with failure type None, which means the player shouldn't see this");
		}

		
		// Assignment rather than += replaces any handlers from a previous setup, so reopening the
		// popup does not stack clicks; the play-on lambda captures this setup's failure type.
		UIEventListener.Get(_FreeRetryButton).onClick = go => FreeRetryButtonPressed();
		UIEventListener.Get(_PlayOnButton).onClick = go => PlayOnButtonPressed(failureType);
		UIEventListener.Get(_CloseButton).onClick = go => GiveUpButtonPressed();

		endOfLevelMessageProvider.ApplyEndOfLevelProgressMessage(_ProgressMessageLabel);
		_ProgressMessageLabel.gameObject.SetActive(true);

		// Skipped for a reshuffle failure, which has no play-on button and no purchase mapping.
		if (failureType != GameEndedEvent.FailureType.ReshuffleFailed)
		{
			var itemType = GetPurchaseTypeForFailureType(failureType);
			_costOfTurnsOrTime = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(itemType);

			_PlayOnCostLabel.FormatFromLocaKey(_costOfTurnsOrTime);
		}
	}

	/// <summary>
	/// Maps six failure types to a purchase item; ReshuffleFailed, BossWon, None and any other
	/// value throw.
	/// </summary>
	private InGameCurrencyItemPurchaser.PurchaseType GetPurchaseTypeForFailureType(GameEndedEvent.FailureType failureType)
	{
		switch(failureType)
		{
		case GameEndedEvent.FailureType.OutOfMoves:
			return InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns;
		case GameEndedEvent.FailureType.OutOfTime:
			return InGameCurrencyItemPurchaser.PurchaseType.PlayOnTime;
		case GameEndedEvent.FailureType.GlumpReachedMoshling:
			return InGameCurrencyItemPurchaser.PurchaseType.Deglump;
		case GameEndedEvent.FailureType.CreepDestroyedJellypeno:
			return InGameCurrencyItemPurchaser.PurchaseType.DesludgeJellybeno;
		case GameEndedEvent.FailureType.CreepDestroyedMoshling:
			return InGameCurrencyItemPurchaser.PurchaseType.DesludgeMoshling;
		case GameEndedEvent.FailureType.CreepDestroyedDroppable:
			return InGameCurrencyItemPurchaser.PurchaseType.DesludgeDroppable;
		default:
			throw new InvalidOperationException("Trying to Play On for an invalid failure type: " + failureType);
		}
	}

	private void FreeRetryButtonPressed()
	{
		if(_buttonHasBeenClicked)
		{
			return;
		}

		// Resume the game before closing so the free-retry callback runs unpaused.
		Time.timeScale = _previousTimescale;
		// Replaces, rather than appends to, the close callback, so only the free-retry action runs
		// on close.
		WindowCloseCallback = _freeRetryDelegate;
		CloseUIWindow();
	}

	private void PlayOnButtonPressed(GameEndedEvent.FailureType failureType)
	{
		if(_buttonHasBeenClicked)
		{
			return;
		}

		var purchaseType = GetPurchaseTypeForFailureType(failureType);
		// The lambda is the callback handed to the purchaser; it grants the bought item, then
		// resumes play and closes the popup.
		SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItem(purchaseType, () => {
			switch(purchaseType)
			{
			case InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns:
				Match3Controller.Instance.ModelInterface.AwardExtraTurns(IAPManager.Instance.IAPManagerSettings.ExtraTurnBoostPackQuantity);
				break;
			case InGameCurrencyItemPurchaser.PurchaseType.PlayOnTime:
				Match3Controller.Instance.ModelInterface.AwardExtraTime(IAPManager.Instance.IAPManagerSettings.ExtraTimeBoostPackQuantity, false);
				break;
			case InGameCurrencyItemPurchaser.PurchaseType.Deglump:
				Match3Controller.Instance.ModelInterface.DeglumpMoshling();
				// Clearing a glump or creep does not add turns by itself, so a player left on
				// their last turn is topped up.
				AddExtraTurnsIfPlayerHasNone();
				break;
			case InGameCurrencyItemPurchaser.PurchaseType.DesludgeMoshling:
				Match3Controller.Instance.ModelInterface.DesludgeMoshling();
				AddExtraTurnsIfPlayerHasNone();
				break;
			case InGameCurrencyItemPurchaser.PurchaseType.DesludgeJellybeno:
				Match3Controller.Instance.ModelInterface.DesludgeJellybeno();
				AddExtraTurnsIfPlayerHasNone();
				break;
			case InGameCurrencyItemPurchaser.PurchaseType.DesludgeDroppable:
				Match3Controller.Instance.ModelInterface.DesludgeDroppable();
				AddExtraTurnsIfPlayerHasNone();
				break;
			}

			Time.timeScale = _previousTimescale;
			AnalyticManager.Instance.SendContinueUsedInfo(purchaseType, Match3Controller.PlayUUID);
			SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_POSITIVE);
			// Appends with += so any close callback already set still runs before or alongside the
			// purchase delegate.
			WindowCloseCallback += _purchaseDelegate;
			CloseUIWindow();
		});
	}

	private void GiveUpButtonPressed()
	{
		// Giving up does not resume time here; the saved scale and the caller's close and retry
		// callbacks pass to RetryPopup, which opens once this window has closed.
		WindowCloseCallback = () => RetryPopup.ShowForGameMode(WindowStackController.Instance.GameWindowStack, _failureType, _levelModeInfo, _closeDelegate, _retryDelegate, _previousTimescale);
		CloseUIWindow();
	}

	public override void OnGainFocus()
	{
		base.OnGainFocus();
		// Regaining focus, for example after a shop window on top closes, re-enables clicks and
		// refreshes the price colour, since the balance may have changed.
		_buttonHasBeenClicked = false;
		UpdateButtonColour();
	}

	private void UpdateButtonColour()
	{
		int hardCoinBalance = PlayerData.Instance.Bank.HardCurrency.Amount;
		// Green when the balance covers the price, yellow otherwise; for example a balance of 10
		// against a cost of 12 gives yellow.
		_PlayOnButtonBackground.spriteName = hardCoinBalance >= _costOfTurnsOrTime ? "Button_Full_Green" : "Button_Full_Yellow";
	}

	public override void OnLoseFocus()
	{
		_buttonHasBeenClicked = true;
	}

	// IAP Fall back code
	private void AddExtraTurnsIfPlayerHasNone()
	{
		// Triggers at one turn or fewer; with 1 remaining the emergency quantity is granted, with
		// 2 nothing is added.
		if( GameVisuals.Instance._GameHUD.TurnsRemaining <= 1 )
		{
			Match3Controller.Instance.ModelInterface.AwardExtraTurns(IAPManager.Instance.IAPManagerSettings.EmergencyExtraTurnsQuantity);
		}
	}
}
