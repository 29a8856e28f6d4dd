using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Saving;
using UnityEngine;

/// <summary>
/// The player's own state: identity, locale, bank, lives, level scores and stars, and progress
/// markers. Everything that must outlive a run sits in save slots (registered through
/// IRegistersSaveSlots) and is committed when it changes. The first run after install starts the
/// bank with the tweak data's starting amounts and full lives. Ready once the first save load has
/// been applied.
/// </summary>
public class PlayerData : DependableSingleton<PlayerData>, IRegistersSaveSlots
{
	private static BoolSaveable _hasStarted;
	private static StringSaveable _facebookUserId;
	private static StringSaveable _identityGameUserId;
	private static StringSaveable _identityGameSessionToken;
	private static StringSaveable _playerName;
	private static StringSaveable _profilePictureUrl;
	private static StringSaveable _playerCurrency;
	private static BoolSaveable _hasFacebookPublishPermissions;
	private static BoolSaveable _hasRequestedFacebookPublishPermissions;
	private static BoolSaveable _hasEverLoggedInToFacebook;
	private static BoolSaveable _attemptedToConnectForReward;
	private static BoolSaveable _hasSeenMapPopup;
	private static IntSaveable _numberOfLives;
	private static DateTimeSaveable _nextLifeTime;
	private static DictionarySaveable<int> _levelScores;
	private static DictionarySaveable<int> _levelStars;
	private static DictionarySaveable<int> _postponedPurchasesAndValues;
	private static DictionarySaveable<string> _postponedSalePurchases;
	private static DictionarySaveable<string> _lastCurrencySendTimes;
	private static DictionarySaveable<string> _lastCurrencyRequestedTimes;
	private static StringSaveable _lastLevelAttempted;
	private static StringSaveable _lastUncompletedLevelAttempted;
	private static IntSaveable _timesRepeatingCurrentLevel;

	public event Action OnScoresChanged = delegate { };

	public Bank Bank { get; private set; }
	public PlayerDataSettings PlayerDataSettings { get; private set; }
	public SendTimeStamps LastCurrencySendTimeStamps { get; private set; }
	public SendTimeStamps LastCurrencyRequestedTimeStamps { get; private set; }

	/// <summary>
	/// True in the run that created the player's save.
	/// </summary>
	public bool IsTheInitialRunAfterInstall { get; private set; }

	#region Saving
	public static void RegisterSaveSlots()
	{
		Save save = SaveManager.Instance.Save;
		_hasStarted = save.RegisterBlobAllPlatforms("PlayerDataStarted", new BoolSaveable(false));
		_facebookUserId = save.RegisterBlobAllPlatforms("FacebookUserId", new StringSaveable(string.Empty));
		_identityGameUserId = save.RegisterBlobAllPlatforms("IdentityGameUserId", new StringSaveable(string.Empty));
		_identityGameSessionToken = save.RegisterBlobAllPlatforms("IdentityGameSessionToken", new StringSaveable(string.Empty));
		_playerName = save.RegisterBlobAllPlatforms("PlayerName", new StringSaveable(string.Empty));
		_profilePictureUrl = save.RegisterBlobAllPlatforms("ProfilePictureUrl", new StringSaveable(string.Empty));
		_playerCurrency = save.RegisterBlobAllPlatforms("PlayerCurrency", new StringSaveable("USD"));
		_hasFacebookPublishPermissions = save.RegisterBlobAllPlatforms("HasFacebookPublishPermissions", new BoolSaveable(false));
		_hasRequestedFacebookPublishPermissions = save.RegisterBlobAllPlatforms("HasRequestedFacebookPublishPermissions", new BoolSaveable(false));
		_hasEverLoggedInToFacebook = save.RegisterBlobAllPlatforms("HasEverLoggedInToFacebook", new BoolSaveable(false));
		_attemptedToConnectForReward = save.RegisterBlobAllPlatforms("AttemptedToConnectForReward", new BoolSaveable(false));
		_hasSeenMapPopup = save.RegisterBlobAllPlatforms("HasSeenMapPopup", new BoolSaveable(false));
		_numberOfLives = save.RegisterBlobAllPlatforms("NumberOfLives", new IntSaveable(0));
		_nextLifeTime = save.RegisterBlobAllPlatforms("NextLifeTime", new DateTimeSaveable(DateTime.MinValue));
		_levelScores = save.RegisterBlobAllPlatforms("LevelScores", new DictionarySaveable<int>());
		_levelStars = save.RegisterBlobAllPlatforms("LevelStars", new DictionarySaveable<int>());
		_postponedPurchasesAndValues = save.RegisterBlobAllPlatforms("PostponedPurchasesAndValues", new DictionarySaveable<int>());
		_postponedSalePurchases = save.RegisterBlobAllPlatforms("PostponedSalePurchases", new DictionarySaveable<string>());
		_lastCurrencySendTimes = save.RegisterBlobAllPlatforms("LastCurrencySendTimeStamps", new DictionarySaveable<string>());
		_lastCurrencyRequestedTimes = save.RegisterBlobAllPlatforms("LastCurrencyRequestedTimeStamps", new DictionarySaveable<string>());
		_lastLevelAttempted = save.RegisterBlobAllPlatforms("LastLevelAttempted", new StringSaveable(string.Empty));
		_lastUncompletedLevelAttempted = save.RegisterBlobAllPlatforms("LastUncompletedLevelAttempted", new StringSaveable(string.Empty));
		_timesRepeatingCurrentLevel = save.RegisterBlobAllPlatforms("TimesRepeatingCurrentLevel", new IntSaveable(0));
	}

	private static void Commit()
	{
		SaveManager.Instance.Commit();
	}
	#endregion

	#region Unity Callbacks
	protected override void Awake()
	{
		base.Awake();
		if (SingletonBehaviour<PlayerData>.Instance != this)
		{
			return;
		}
		DontDestroyOnLoad(gameObject);

		// The first access creates the save manager, which registers the slots and loads.
		SaveManager saveManager = SaveManager.Instance;
		saveManager.WaitForFirstLoad(() =>
		{
			Initialise();
			Ready();
		});
	}
	#endregion

	private void Initialise()
	{
		PlayerDataSettings = new PlayerDataSettings();
		Bank = new Bank();
		LastCurrencySendTimeStamps = new SendTimeStamps(_lastCurrencySendTimes.Value, PlayerDataSettings.CurrencyInteractionCooldownHours);
		LastCurrencyRequestedTimeStamps = new SendTimeStamps(_lastCurrencyRequestedTimes.Value, PlayerDataSettings.CurrencyInteractionCooldownHours);

		if (!_hasStarted.Value)
		{
			IsTheInitialRunAfterInstall = true;
			Bank.SoftCurrency.SetStartingAmount(Bank.InitialSoftCurrency);
			Bank.HardCurrency.SetStartingAmount(Bank.InitialHardCurrency);
			_numberOfLives.Value = MaxLives;
			_hasStarted.Value = true;
			Commit();
		}
	}

	#region Identity
	public string FacebookUserId
	{
		get { return _facebookUserId.Value; }
		set
		{
			_facebookUserId.Value = value ?? string.Empty;
			if (!string.IsNullOrEmpty(value))
			{
				_hasEverLoggedInToFacebook.Value = true;
			}
			Commit();
		}
	}

	public bool HasFacebookUserId
	{
		get { return !string.IsNullOrEmpty(FacebookUserId); }
	}

	public string IdentityGameUserId
	{
		get { return _identityGameUserId.Value; }
		set { _identityGameUserId.Value = value ?? string.Empty; Commit(); }
	}

	public bool HasIdentityGameUserId
	{
		get { return !string.IsNullOrEmpty(IdentityGameUserId); }
	}

	public string IdentityGameSessionToken
	{
		get { return _identityGameSessionToken.Value; }
		set { _identityGameSessionToken.Value = value ?? string.Empty; Commit(); }
	}

	/// <summary>
	/// Session of the web canvas; lives only as long as the run.
	/// </summary>
	public string FacebookCanvasSessionToken { get; set; }

	public string PlayerName
	{
		get { return _playerName.Value; }
	}

	public string ProfilePictureUrl
	{
		get { return _profilePictureUrl.Value; }
	}

	public void UpdatePlayerName(string name)
	{
		_playerName.Value = name ?? string.Empty;
		Commit();
	}

	public void UpdateProfilePictureUrl(string url)
	{
		_profilePictureUrl.Value = url ?? string.Empty;
		Commit();
	}

	public bool HasFacebookPublishPermissions
	{
		get { return _hasFacebookPublishPermissions.Value; }
	}

	public void UpdateFacebookPublishPermissions(bool granted)
	{
		_hasFacebookPublishPermissions.Value = granted;
		Commit();
	}

	public bool HasPlayerRequestedFacebookPublishPermissions
	{
		get { return _hasRequestedFacebookPublishPermissions.Value; }
		set { _hasRequestedFacebookPublishPermissions.Value = value; Commit(); }
	}

	public bool HasEverLoggedInToFacebook
	{
		get { return _hasEverLoggedInToFacebook.Value; }
		set { _hasEverLoggedInToFacebook.Value = value; Commit(); }
	}

	public bool AttemptedToConnectForReward
	{
		get { return _attemptedToConnectForReward.Value; }
		set { _attemptedToConnectForReward.Value = value; Commit(); }
	}
	#endregion

	#region Locale
	/// <summary>
	/// The device's locale, e.g. "en_GB"; "en_GB" when the device gives none.
	/// </summary>
	public string PlayerLocale
	{
		get
		{
			string locale = SelfInstantiatingSingleton<DeviceManager>.Instance.DeviceLocale;
			return string.IsNullOrEmpty(locale) ? "en_GB" : locale;
		}
	}

	/// <summary>
	/// The device's language, e.g. "en"; "en" when the device gives none.
	/// </summary>
	public string LanguageCode
	{
		get
		{
			string language = SelfInstantiatingSingleton<DeviceManager>.Instance.DeviceLanguage;
			return string.IsNullOrEmpty(language) ? "en" : language;
		}
	}

	/// <summary>
	/// The ISO code of the currency the store prices are in.
	/// </summary>
	public string PlayerCurrency
	{
		get { return _playerCurrency.Value; }
		set { _playerCurrency.Value = string.IsNullOrEmpty(value) ? "USD" : value; Commit(); }
	}

	public double PlayerUSDExchange { get; set; }
	#endregion

	#region Economy
	public Dictionary<string, int> PostponedPurchasesAndValues
	{
		get { return _postponedPurchasesAndValues.Value; }
	}

	public Dictionary<string, string> PostponedSalePurchases
	{
		get { return _postponedSalePurchases.Value; }
	}
	#endregion

	#region Lives
	public int MaxLives
	{
		get { return PlayerDataSettings != null ? PlayerDataSettings.MaxLives : 5; }
	}

	private TimeSpan LifeRefillInterval
	{
		get { return TimeSpan.FromMinutes(PlayerDataSettings != null ? PlayerDataSettings.LifeRefillMinutes : 30f); }
	}

	public int NumberOfLives
	{
		get
		{
			RefillLivesOverTime();
			return _numberOfLives.Value;
		}
	}

	public bool AreLivesFull
	{
		get { return NumberOfLives >= MaxLives; }
	}

	/// <summary>
	/// Time left until the next life comes back, as a time of day (DateTime.MinValue plus the wait);
	/// DateTime.MinValue when lives are full.
	/// </summary>
	public DateTime TimeTillNextLifeRefill
	{
		get
		{
			if (AreLivesFull)
			{
				return DateTime.MinValue;
			}
			TimeSpan left = _nextLifeTime.Value - TimeManager.Now;
			return left > TimeSpan.Zero ? DateTime.MinValue + left : DateTime.MinValue;
		}
	}

	public void ConsumeLife()
	{
		RefillLivesOverTime();
		if (_numberOfLives.Value <= 0)
		{
			return;
		}
		if (_numberOfLives.Value >= MaxLives)
		{
			_nextLifeTime.Value = TimeManager.Now + LifeRefillInterval;
		}
		_numberOfLives.Value = _numberOfLives.Value - 1;
		Commit();
	}

	/// <summary>
	/// Gives lives back, up to the maximum.
	/// </summary>
	public void AwardLives(int lives)
	{
		if (lives <= 0)
		{
			return;
		}
		RefillLivesOverTime();
		_numberOfLives.Value = Math.Min(MaxLives, _numberOfLives.Value + lives);
		Commit();
	}

	public void RefillLives()
	{
		_numberOfLives.Value = MaxLives;
		Commit();
	}

	/// <summary>
	/// Adds the lives that have come back since the last look, one per refill interval.
	/// </summary>
	private void RefillLivesOverTime()
	{
		if (_numberOfLives.Value >= MaxLives)
		{
			return;
		}
		DateTime now = TimeManager.Now;
		if (now < _nextLifeTime.Value)
		{
			return;
		}
		TimeSpan interval = LifeRefillInterval;
		int regained = 1 + (int)((now - _nextLifeTime.Value).Ticks / interval.Ticks);
		int lives = Math.Min(MaxLives, _numberOfLives.Value + regained);
		_nextLifeTime.Value = _nextLifeTime.Value + TimeSpan.FromTicks(interval.Ticks * regained);
		_numberOfLives.Value = lives;
		Commit();
	}
	#endregion

	#region Progress
	public Dictionary<string, int> LevelScores
	{
		get { return _levelScores.Value; }
	}

	public Dictionary<string, int> LevelStars
	{
		get { return _levelStars.Value; }
	}

	public int NumberOfStars
	{
		get { return LevelStars.Values.Sum(); }
	}

	/// <summary>
	/// A level (or gate or end node) is completed once a score above zero is recorded for it.
	/// </summary>
	public bool LevelCompleted(string levelId)
	{
		int score;
		return levelId != null && LevelScores.TryGetValue(levelId, out score) && score > 0;
	}

	/// <summary>
	/// Keeps the best score and the most stars of the stage. When posted, an improved result is
	/// also sent to the backend and written into the cached leaderboard.
	/// </summary>
	public void RegisterNewScore(Stage stage, bool posted)
	{
		int oldScore;
		int oldStars;
		bool hadScore = LevelScores.TryGetValue(stage.LevelId, out oldScore);
		LevelStars.TryGetValue(stage.LevelId, out oldStars);

		bool improved = !hadScore || stage.Score > oldScore || stage.Stars > oldStars;
		if (!improved)
		{
			return;
		}

		LevelScores[stage.LevelId] = Math.Max(stage.Score, oldScore);
		LevelStars[stage.LevelId] = Math.Max(stage.Stars, oldStars);
		if (stage.LevelId == LastLevelAttempted)
		{
			_timesRepeatingCurrentLevel.Value = 0;
		}
		Commit();

		if (posted)
		{
			Stage best = new Stage(stage.LevelId, LevelScores[stage.LevelId], LevelStars[stage.LevelId]);
			ScoreUtils.PostStagesToBackend(new Dictionary<string, Stage> { { stage.LevelId, best } });
			if (SingletonBehaviour<DataCacheManager>.Instance != null)
			{
				SingletonBehaviour<DataCacheManager>.Instance.UpdateScoreInCachedLeaderboard(stage.LevelId, best.Score);
			}
		}

		OnScoresChanged();
	}

	/// <summary>
	/// Called each time a level is started (or retried): counts repeated attempts at the same
	/// uncompleted level.
	/// </summary>
	public void LevelLoaded(string levelId)
	{
		if (levelId == _lastLevelAttempted.Value && !LevelCompleted(levelId))
		{
			_timesRepeatingCurrentLevel.Value = _timesRepeatingCurrentLevel.Value + 1;
		}
		else
		{
			_timesRepeatingCurrentLevel.Value = 0;
		}
		_lastLevelAttempted.Value = levelId;
		Commit();
	}

	public string LastLevelAttempted
	{
		get { return _lastLevelAttempted.Value; }
	}

	/// <summary>
	/// The furthest node the player has reached and not completed: where the map puts the player.
	/// Empty until the first level has been reached, which counts as the first level of the first
	/// area.
	/// </summary>
	public string LastUncompletedLevelAttempted
	{
		get
		{
			if (string.IsNullOrEmpty(_lastUncompletedLevelAttempted.Value) && SingletonBehaviour<MapProgressController>.Instance != null)
			{
				MapProgressController map = SingletonBehaviour<MapProgressController>.Instance;
				if (map.AreaOrderData != null && map.AreaOrderData.AreaNames != null && map.AreaOrderData.AreaNames.Count > 0)
				{
					return map.GetMapAreaData(map.AreaOrderData.AreaNames[0]).FirstLevel;
				}
			}
			return _lastUncompletedLevelAttempted.Value;
		}
		set
		{
			_lastUncompletedLevelAttempted.Value = value ?? string.Empty;
			Commit();
		}
	}

	public int TimesRepeatingCurrentLevel
	{
		get { return _timesRepeatingCurrentLevel.Value; }
	}

	/// <summary>
	/// Index on the main path of the furthest completed main-path level; -1 when none is.
	/// </summary>
	public int HighestCompletedMainPathLevelIndex
	{
		get
		{
			int highest = -1;
			foreach (KeyValuePair<string, int> entry in LevelScores)
			{
				if (entry.Value > 0 && LevelOrder.Instance.IsValidLevelId(entry.Key) && LevelOrder.Instance.IsMainPath(entry.Key))
				{
					highest = Math.Max(highest, LevelOrder.Instance.GetIndex(entry.Key));
				}
			}
			return highest;
		}
	}

	/// <summary>
	/// The player's progress stops at a gate node.
	/// </summary>
	public bool PlayerIsAtGate()
	{
		string level = LastUncompletedLevelAttempted;
		return !string.IsNullOrEmpty(level) && level.Contains("Gate") && !LevelCompleted(level);
	}

	public bool HasSeenMapPopup
	{
		get { return _hasSeenMapPopup.Value; }
		set { _hasSeenMapPopup.Value = value; Commit(); }
	}
	#endregion

	/// <summary>
	/// A save slot holding a string-keyed dictionary; values are converted back to TValue on load.
	/// </summary>
	public class DictionarySaveable<TValue> : Saveable<Dictionary<string, TValue>>
	{
		public DictionarySaveable() : base(new Dictionary<string, TValue>())
		{
		}

		public new Dictionary<string, TValue> Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void InitFromJSON(object deserializedJSON)
		{
			Dictionary<string, TValue> loaded = new Dictionary<string, TValue>();
			foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)deserializedJSON)
			{
				loaded[entry.Key] = (TValue)InspectorConversion.Convert(entry.Value, typeof(TValue));
			}
			// The same dictionary is kept, so references handed out earlier see the loaded values.
			_value.Clear();
			foreach (KeyValuePair<string, TValue> entry in loaded)
			{
				_value[entry.Key] = entry.Value;
			}
		}

		public override object GetSerializableData()
		{
			return _value.ToDictionary(entry => entry.Key, entry => (object)entry.Value);
		}

		public override bool Equals(Saveable other)
		{
			DictionarySaveable<TValue> typed = other as DictionarySaveable<TValue>;
			return typed != null && _value.Count == typed._value.Count
				&& _value.All(entry => typed._value.ContainsKey(entry.Key) && EqualityComparer<TValue>.Default.Equals(entry.Value, typed._value[entry.Key]));
		}
	}
}

/// <summary>
/// Tweakable player settings ("Settings" / "PlayerData").
/// </summary>
public class PlayerDataSettings
{
	[InspectorValue("ShowCinematic", "Play the intro cinematic from the main menu")]
	public bool ShowCinematic { get; private set; } = true;

	[InspectorValue("ShowOldGameFailedPopup", "Use the old game failed popup")]
	public bool ShowOldGameFailedPopup { get; private set; } = false;

	[InspectorValue("MaxLives", "Most lives a player can hold")]
	public int MaxLives { get; private set; } = 5;

	[InspectorValue("LifeRefillMinutes", "Minutes for one life to come back")]
	public float LifeRefillMinutes { get; private set; } = 30f;

	[InspectorValue("CurrencyInteractionCooldownHours", "Hours before the same friend can be sent or asked for currency again")]
	public float CurrencyInteractionCooldownHours { get; private set; } = 24f;

	protected TweakAutoRegister _tweakAutoRegister;

	public PlayerDataSettings()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "PlayerData");
	}
}

/// <summary>
/// When the player last sent currency to (or asked it of) each friend, by Facebook id, with the
/// cooldown before the same friend can be chosen again. The times live in a save slot.
/// </summary>
public class SendTimeStamps
{
	private readonly Dictionary<string, string> _times;
	private readonly TimeSpan _cooldown;

	public SendTimeStamps(Dictionary<string, string> times, float cooldownHours)
	{
		_times = times;
		_cooldown = TimeSpan.FromHours(cooldownHours);
	}

	public bool CanInteract(string facebookId)
	{
		string stored;
		if (string.IsNullOrEmpty(facebookId) || !_times.TryGetValue(facebookId, out stored))
		{
			return true;
		}
		DateTime last;
		if (!DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out last))
		{
			return true;
		}
		return TimeManager.Now - last >= _cooldown;
	}

	public void Interaction(string[] facebookIds)
	{
		if (facebookIds == null)
		{
			return;
		}
		string now = TimeManager.Now.ToString("o", CultureInfo.InvariantCulture);
		foreach (string facebookId in facebookIds)
		{
			if (!string.IsNullOrEmpty(facebookId))
			{
				_times[facebookId] = now;
			}
		}
		SaveManager.Instance.Commit();
	}

	/// <summary>
	/// Whether the "send jelly beans" button shows for this friend.
	/// </summary>
	public bool ShowJellyBeenForUser(string facebookId)
	{
		return CanInteract(facebookId);
	}
}
