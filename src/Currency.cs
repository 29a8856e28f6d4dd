using System;
using System.Collections.Generic;
using Saving;
using UnityEngine;

/// <summary>
/// One of the player's currencies. The balance is kept in the save (one slot per currency) and
/// every change is committed, raised through CurrencyChanged and reported to analytics. Amounts
/// awarded for a tutorial ("tutorial" reason) are a temporary bonus: they count in Amount but are
/// saved only once CommitTemporaryBonus is called, when the tutorial is finished. A spend the
/// balance cannot cover is refused.
/// </summary>
public abstract class Currency
{
	public const string TEMPORARY_BONUS_REASON = "tutorial";

	private readonly IntSaveable _savedAmount;
	private int _temporaryBonus;

	/// <summary>
	/// New balance, and where on screen the change came from (null when from nowhere in particular).
	/// </summary>
	public event Action<int, Vector3?> CurrencyChanged = delegate { };

	protected Currency()
	{
		_savedAmount = SaveManager.Instance.Save.RegisterBlobAllPlatforms(SaveKey, new IntSaveable(0));
	}

	/// <summary>
	/// The save slot holding the balance.
	/// </summary>
	public abstract string SaveKey { get; }

	/// <summary>
	/// The currency's name in analytics events.
	/// </summary>
	public abstract string AnalyticsName { get; }

	public int Amount
	{
		get { return _savedAmount.Value + _temporaryBonus; }
	}

	public void Add(int amount, string reason, string transactionId = null, Vector3? dooberStart = null)
	{
		if (amount <= 0)
		{
			if (amount < 0)
			{
				UnityEngine.Debug.LogWarning(string.Format("Refusing to add a negative amount ({0}) of {1}", amount, AnalyticsName));
			}
			return;
		}

		if (reason == TEMPORARY_BONUS_REASON)
		{
			_temporaryBonus += amount;
		}
		else
		{
			_savedAmount.Value = _savedAmount.Value + amount;
			SaveManager.Instance.Commit();
		}
		Changed(amount, reason, transactionId, dooberStart);
	}

	/// <summary>
	/// Takes the amount from the balance, the temporary bonus first. Returns false, changing
	/// nothing, when the balance cannot cover it.
	/// </summary>
	public bool Subtract(int amount, string reason, string id)
	{
		if (amount < 0)
		{
			UnityEngine.Debug.LogWarning(string.Format("Refusing to subtract a negative amount ({0}) of {1}", amount, AnalyticsName));
			return false;
		}
		if (amount > Amount)
		{
			UnityEngine.Debug.LogWarning(string.Format("Refusing to spend {0} {1}: the balance is {2}", amount, AnalyticsName, Amount));
			return false;
		}
		if (amount == 0)
		{
			return true;
		}

		int fromBonus = Math.Min(amount, _temporaryBonus);
		_temporaryBonus -= fromBonus;
		_savedAmount.Value = _savedAmount.Value - (amount - fromBonus);
		SaveManager.Instance.Commit();
		Changed(-amount, reason, id, null);
		return true;
	}

	/// <summary>
	/// Makes the temporary bonus part of the saved balance.
	/// </summary>
	public void CommitTemporaryBonus()
	{
		if (_temporaryBonus == 0)
		{
			return;
		}
		_savedAmount.Value = _savedAmount.Value + _temporaryBonus;
		_temporaryBonus = 0;
		SaveManager.Instance.Commit();
	}

	/// <summary>
	/// Sets the balance of a new player (the bank's starting amount). Not reported as a change of
	/// the economy.
	/// </summary>
	public void SetStartingAmount(int amount)
	{
		_savedAmount.Value = Math.Max(0, amount);
		_temporaryBonus = 0;
		CurrencyChanged(Amount, null);
	}

	private void Changed(int delta, string reason, string transactionId, Vector3? position)
	{
		CurrencyChanged(Amount, position);

		if (SingletonBehaviour<AnalyticManager>.Instance != null)
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData["currency"] = AnalyticsName;
			eventData["amount"] = delta;
			eventData["reason"] = reason ?? string.Empty;
			eventData["transactionId"] = transactionId ?? string.Empty;
			eventData["balance"] = Amount;
			SingletonBehaviour<AnalyticManager>.Instance.PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.GAME_ECONOMY), eventData);
		}
	}
}

/// <summary>
/// The currency earned in play (jelly beans).
/// </summary>
public class SoftCurrency : Currency
{
	public override string SaveKey { get { return "SoftCurrency"; } }
	public override string AnalyticsName { get { return "soft"; } }
}

/// <summary>
/// The premium currency (diamonds), bought or awarded.
/// </summary>
public class HardCurrency : Currency
{
	public override string SaveKey { get { return "HardCurrency"; } }
	public override string AnalyticsName { get { return "hard"; } }
}
