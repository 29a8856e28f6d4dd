/*
 * Tracks how many of each boost the player owns, saves those counts, and applies boosts before and
 * during a level. Counts live in a static saveable dictionary keyed by each boost's resource type,
 * so RegisterSaveSlots must run before any count is read or changed. Pre-game boosts write into a
 * BoostLevelModififiers object that ApplyBoostLevelModifiers later hands to the model. In-game
 * boosts are created on each use, kept in an applied list and activated against the
 * ModelInterface, which must be set first. Both kinds report back through completion callbacks
 * that spend one count, raise _OnBoostActivated and send analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using Saving;
using Match3;

namespace Match3
{
	public class BoostManager : DependableSingleton<BoostManager>, IRegistersSaveSlots
	{
		/// <summary>
		/// Holds the in-game boost instances activated this level, in the order they were applied;
		/// RemoveAppliedInGameBoost falls back to the first entry as the current boost.
		/// </summary>
		private readonly List<IInGameBoost> _appliedInGameBoosts = new List<IInGameBoost>() ;

		public enum BoostSource
		{
			game,
			hint,
			tutorial,
			sales
		}

		/// <summary>
		/// This field is static and shared by every instance; it stays null until RegisterSaveSlots
		/// runs, and every count lookup goes through it.
		/// </summary>
		private static BoostDictionarySaveable _boostSaveable;
		private BoostLevelModififiers _boostLevelModifiers;
		private ModelInterface _modelInterface;

		/// <summary>
		/// The saveable's untyped Value is cast on each access, so changes made through this
		/// property land in the same dictionary that gets saved.
		/// </summary>
		private Dictionary<Type, BoostTypeData> BoostTypeToBoostTypeData { get { return (Dictionary<Type, BoostTypeData>)_boostSaveable.Value; } }
		
		/// <summary>
		/// Raised once for each successful pre-game or in-game activation, after the spent count
		/// has been taken off.
		/// </summary>
		public event Action<Boost> _OnBoostActivated = delegate(Boost a){};
		
		/// <summary>
		/// Write-only; ApplyInGameBoost and ApplyBoostLevelModifiers use it, so it must be set
		/// before either is called.
		/// </summary>
		public ModelInterface ModelInterface { set { _modelInterface = value; } }
		
		public IInGameBoost InteractiveInGameBoost
		{ get; private set; }
		
		protected override void Awake()
		{
			base.Awake();
			
			// Starts with an empty modifiers object and defers the legacy shield conversion until
			// the scene dependencies report ready; only then does this singleton mark itself
			// ready.
			ResetLevelModifiers();
			
			SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);
			
			Ready();
		}
		private void WhenDependenciesAreReady()
		{
			ConvertLegacyShieldBoosts();
		}
		
		private void ConvertLegacyShieldBoosts()
		{
			// The conversion runs only while the persistent shield is still locked, and it unlocks
			// that boost straight away, so this condition is false on later calls.
			bool shouldConvertBoosts =
				!SingletonBehaviour<TutorialManager>.Instance.IsBoostUnlocked(BoostType.PERSISTENT_SHIELD)
				&& SingletonBehaviour<TutorialManager>.Instance.IsBoostUnlocked(BoostType.SHIELD);
			
			if(!shouldConvertBoosts)
				return;
			
			SingletonBehaviour<TutorialManager>.Instance.BoostUnlocked(BoostType.PERSISTENT_SHIELD);
			
			int shieldBoostCount = GetCountForBoost(typeof(ShieldBoost));
			// Each old shield becomes three persistent shields; for example, 4 shields give 12.
			// The shield entry itself is left unchanged.
			int persistentShieldBoostCount = shieldBoostCount * 3;
			Type persistentShieldBoostType = typeof(PersistentShieldBoost);
			Debug.LogFormat("Converting Existing Shield Boosts from {0} to {1}", Debug.Color.cyan, shieldBoostCount, persistentShieldBoostCount);
			CheckTypeIsABoostType(persistentShieldBoostType);
			
			BoostTypeData boostTypeData;
			if(!BoostTypeToBoostTypeData.TryGetValue(persistentShieldBoostType, out boostTypeData))
			{
				// The entry is created on demand with a zero count, in the same way AwardBoost
				// does it.
				boostTypeData = new BoostTypeData(persistentShieldBoostType, 0);
				BoostTypeToBoostTypeData.Add(persistentShieldBoostType, boostTypeData);
			}
			// Added with source game, so the converted boosts go to the permanent count rather
			// than the tutorial count.
			boostTypeData.Add(persistentShieldBoostCount, BoostSource.game);
			return;
		}
		
		private void CheckTypeIsABoostType(Type boostType)
		{
			if (!typeof(Boost).IsAssignableFrom(boostType))
			{
				throw new InvalidOperationException("Received a type that wasn't a boost " + boostType);
			}
		}
		private bool IsTypeAnInGameBoostType(Type boostType)
		{
			return typeof(IInGameBoost).IsAssignableFrom(boostType);
		}
		private void CheckTypeIsAnInGameBoostType(Type boostType)
		{
			if (!IsTypeAnInGameBoostType(boostType))
			{
				throw new InvalidOperationException("Received a type that wasn't an in-game boost " + boostType);
			}
		}
		private void CheckTypeIsAPreGameBoostType(Type boostType)
		{
			if (!typeof(IPreGameBoost).IsAssignableFrom(boostType))
			{
				throw new InvalidOperationException("Received a type that wasn't a pre-game boost " + boostType);
			}
		}
		

		/// <summary>
		/// Maps the enum to the resource type used as the dictionary key. NONE and any unmapped
		/// value give null, which AwardBoost treats as nothing to award.
		/// </summary>
		private Type GetBoostTypeForBoostType(BoostType boostType)
		{
			switch(boostType)
			{
				case BoostType.NONE: return null;
				case BoostType.EXTRA_TIME: return typeof(ExtraTimeBoost);
				case BoostType.EXTRA_TURNS: return typeof(ExtraMovesBoost);
				case BoostType.HAMMER: return typeof(HammerBoost);
				case BoostType.SHUFFLE: return typeof(ReshuffleBoost);
				case BoostType.TELEPORT: return typeof(TeleportBoost);
				case BoostType.SUPER_BOOST: return typeof(SuperGemBoost);
				case BoostType.SHIELD: return typeof(ShieldBoost);
				case BoostType.PERSISTENT_SHIELD: return typeof(PersistentShieldBoost);
				case BoostType.LOCK_TILE: return typeof(LockTileBoost);
				
				default: return null;
			}
		}
		
		public void AwardBoost(BoostType boostType, BoostSource boostSource, int count = 1, string bundleName = "")
		{
			Type boostActivationType = GetBoostTypeForBoostType(boostType);
			if(boostActivationType != null)
				AwardBoost(boostActivationType, boostSource, count, bundleName);
		}

		/// <summary>
		/// Adds to the owned count for a Boost subtype, creating its entry on the first award, then
		/// reports the award to analytics.
		/// </summary>
		public void AwardBoost(Type boostResourceType, BoostSource source, int numberToAward = 1, string bundleName = "")
		{
			CheckTypeIsABoostType(boostResourceType);

			BoostTypeData data;
			if(!BoostTypeToBoostTypeData.TryGetValue(boostResourceType, out data))
			{
				data = new BoostTypeData(boostResourceType, 0);
				BoostTypeToBoostTypeData.Add(boostResourceType, data);
			}

			data.Add(numberToAward, source);

			// Hint and tutorial sources are reported by name; any other source is labelled by
			// whether the type is an in-game or a pre-game boost.
			string sourceString = GetSourceStringForBoost(source, boostResourceType);

			// Inside a level, the report carries the play id, level name and round. Outside a
			// level, only sales awards are reported, with the bundle name and zeroed level fields.
			if (AnalyticManager.Instance != null && Match3Controller.Instance != null)
			{
				AnalyticManager.Instance.SendBoostObtained(boostResourceType, sourceString, Match3Controller.PlayUUID, Match3Controller.Instance.LevelDescription.UniqueLevelName, Match3Controller.Instance.RoundIndex, numberToAward, string.Empty);
			}
			else if(source == BoostSource.sales)
			{
				AnalyticManager.Instance.SendBoostObtained (boostResourceType, sourceString, 0,  string.Empty,  0, numberToAward, bundleName);
			}
		}

		/// <summary>
		/// Moves every tutorial-granted count into the permanent count, which is the only part
		/// GetSerializableData writes.
		/// </summary>
		public void CommitTutorialBoostsToSave()
		{
			foreach (var keyValuePair in BoostTypeToBoostTypeData)
			{
				keyValuePair.Value.TutorialComplete();
			}
		}

		private string GetSourceStringForBoost(BoostSource source, Type boostResourceType)
		{
			if(source == BoostManager.BoostSource.hint || source == BoostManager.BoostSource.tutorial)
			{
				return source.ToString();
			}
			return IsTypeAnInGameBoostType(boostResourceType) ? "in_game" : "pre_game";
		}

		public IInGameBoost CurrentAppliedInGameBoost
		{ get; private set; }

		/// <summary>
		/// Creates a fresh instance of the given IInGameBoost type, removes board-input boosts if
		/// the new one's usage calls for it, then activates the new boost.
		/// </summary>
		public void ApplyInGameBoost(Type boostActivationType, BoostSource source)
		{
			CheckTypeIsAnInGameBoostType(boostActivationType);
			
			IInGameBoost boost = (IInGameBoost) Activator.CreateInstance(boostActivationType);

			// All three usage kinds listed here remove any applied BOARD_INPUT boost, so applying
			// a board-input boost always replaces any earlier one.
			if (boost.GetBoostUsage() == BoostUsageType.BOARD_INPUT || boost.GetBoostUsage() == BoostUsageType.ONE_SHOT || boost.GetBoostUsage() == BoostUsageType.PERSISTANT_OVER_TURNS)
			{
				RemoveAllBoardInputInGameBoosts();
			}

			// Persistent boosts send a used report as soon as they are applied.
			if (boost.GetBoostUsage() == BoostUsageType.PERSISTANT_OVER_TURNS)
			{
				string sourceString = GetSourceStringForBoost(((Boost)boost).GetBoostSource(), ((Boost)boost).GetResourceType());
				AnalyticManager.Instance.SendBoostUsed(((Boost)boost).GetResourceType(), sourceString, Match3Controller.PlayUUID, Match3Controller.Instance.LevelDescription.UniqueLevelName, Match3Controller.Instance.RoundIndex);
			}

			// The boost is added to the list before Activate because a boost may call its
			// completion callback inside Activate, and that path looks the instance up by type to
			// deactivate it. CurrentAppliedInGameBoost is set only after Activate returns.
			_appliedInGameBoosts.Add(boost);
			boost.Activate(_modelInterface, source, InGameBoostActivationCompleted);
			CurrentAppliedInGameBoost = boost;
		}

		private void RemoveAllBoardInputInGameBoosts()
		{
			// Iterates over a ToList copy because entries are removed from the list inside the
			// loop.
			foreach (IInGameBoost inGameBoost in _appliedInGameBoosts.ToList().Where((IInGameBoost inGameBoost) => inGameBoost.GetBoostUsage() == BoostUsageType.BOARD_INPUT))
			{
				inGameBoost.Deactivate();
				_appliedInGameBoosts.Remove(inGameBoost);
			}
		}

		/// <summary>
		/// Matches the exact type only, so a subclass of the requested type is not found; returns
		/// the first match, or null.
		/// </summary>
		public IInGameBoost GetBoostByType(Type boostActivationType)
		{
			foreach (IInGameBoost inGameBoost in _appliedInGameBoosts)
			{
				if (inGameBoost.GetType() == boostActivationType)
				{
					return inGameBoost;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first applied BOARD_INPUT boost, or null when none is applied.
		/// </summary>
		public IInGameBoost BoardInputBoostIsApplied()
		{
			foreach (IInGameBoost inGameBoost in _appliedInGameBoosts)
			{
				if (inGameBoost.GetBoostUsage() == BoostUsageType.BOARD_INPUT)
				{
					return inGameBoost;
				}
			}

			return null;
		}


		/// <summary>
		/// A new instance is created on every call; pre-game boosts keep their effect in the shared
		/// modifiers, not in the instance.
		/// </summary>
		public void UseBoostPreGame(Type boostActivationType, BoostSource source)
		{
			CheckTypeIsAPreGameBoostType(boostActivationType);

			IPreGameBoost boost = (IPreGameBoost)Activator.CreateInstance(boostActivationType);
			boost.Activate(_boostLevelModifiers, source, PreGameBoostActivationCompleted);
		}

		/// <summary>
		/// Builds a new instance of the type and has it remove its effect from the shared
		/// modifiers.
		/// </summary>
		public void UnuseBoostPreGame(Type boostActivationType)
		{
			CheckTypeIsAPreGameBoostType(boostActivationType);

			IPreGameBoost boost = (IPreGameBoost)Activator.CreateInstance(boostActivationType);
			boost.Deactivate(_boostLevelModifiers);
		}

		/// <summary>
		/// Hands the modifiers collected by pre-game boosts to the model, then marks them used;
		/// ResetLevelModifiers gives the next level a fresh set.
		/// </summary>
		public void ApplyBoostLevelModifiers()
		{
			_modelInterface.ApplyBoostLevelModifiers(_boostLevelModifiers);
			_boostLevelModifiers.Used();
		}

		/// <summary>
		/// Returns the sum of the permanent and tutorial counts, or 0 for a type never awarded;
		/// throws for a type that is not a Boost.
		/// </summary>
		public int GetCountForBoost(Type boostType)
		{
			CheckTypeIsABoostType(boostType);

			if (BoostTypeToBoostTypeData.ContainsKey(boostType))
			{
				return BoostTypeToBoostTypeData[boostType].Count;
			}

			return 0;
		}

		public void OnGameViewChanged(ModelChangedEvent modelChangedEvent)
		{
			// Only boosts still flagged as applied receive the event. A copy is iterated because a
			// handler can remove entries: HammerBoost's completion path ends in
			// RemoveAppliedInGameBoost.
			foreach (IInGameBoost inGameBoost in _appliedInGameBoosts.Where(inGameBoost => inGameBoost.BoostIsApplied).ToList())
			{
				inGameBoost.OnBoardEventViewed(modelChangedEvent);
			}
		}


		private void PreGameBoostActivationCompleted(Boost usedBoost, bool successfullyUsed)
		{
			
			if(successfullyUsed)
			{
				// Indexes the dictionary directly, so a resource type that was never awarded has
				// no entry and makes this indexer throw.
				BoostTypeData data = BoostTypeToBoostTypeData[usedBoost.GetResourceType()];
				data.WasActivated();
				_OnBoostActivated.Invoke(usedBoost);
				
				string sourceString = GetSourceStringForBoost(usedBoost.GetBoostSource(), usedBoost.GetResourceType());
				AnalyticManager.Instance.SendBoostUsed(usedBoost.GetResourceType(), sourceString, Match3Controller.PlayUUID, Match3Controller.Instance.LevelDescription.UniqueLevelName, Match3Controller.Instance.RoundIndex);				
			}
		}

		/// <summary>
		/// Called by an in-game boost when its use ends. On success it spends one count; whether or
		/// not the use succeeded, it deactivates any boost that is not PERSISTANT_OVER_TURNS,
		/// leaving persistent boosts applied.
		/// </summary>
		private void InGameBoostActivationCompleted(IInGameBoost usedBoost, bool successfullyUsed)
		{
			Boost baseIngameBoost = (Boost) usedBoost;
			
			if (successfullyUsed)
			{
				BoostTypeData data = BoostTypeToBoostTypeData[baseIngameBoost.GetResourceType()];
				data.WasActivated();
				_OnBoostActivated.Invoke(baseIngameBoost);

				string sourceString = GetSourceStringForBoost(baseIngameBoost.GetBoostSource(), baseIngameBoost.GetResourceType());
				AnalyticManager.Instance.SendBoostUsed(baseIngameBoost.GetResourceType(), sourceString, Match3Controller.PlayUUID, Match3Controller.Instance.LevelDescription.UniqueLevelName, Match3Controller.Instance.RoundIndex);
			}

			if (usedBoost.GetBoostUsage() != BoostUsageType.PERSISTANT_OVER_TURNS)
			{
				DeactivateAppliedInGameBoost(usedBoost.GetType());
			}
		}

		/// <summary>
		/// Only calls Deactivate and leaves removal from the list to the boost itself, as
		/// HammerBoost does through RemoveAppliedInGameBoost.
		/// </summary>
		public void DeactivateAppliedInGameBoost(Type boostActivationType)
		{
			foreach (IInGameBoost inGameBoost in _appliedInGameBoosts.ToList().Where((IInGameBoost inGameBoost) => inGameBoost.GetType() == boostActivationType))
			{
				inGameBoost.Deactivate();
			}
		}

		public void RemoveAppliedInGameBoost(IInGameBoost inGameBoost)
		{
			_appliedInGameBoosts.Remove(inGameBoost);
			// After a removal, the earliest remaining applied boost becomes current, or null when
			// none is left.
			CurrentAppliedInGameBoost = _appliedInGameBoosts.Count > 0 ? _appliedInGameBoosts[0] : null;
		}

		/// <summary>
		/// Boosts no longer flagged as applied stay in the list; the top bar's boost button is
		/// released afterwards in either case.
		/// </summary>
		public void DeactivateAllInGameBoosts()
		{
			foreach (IInGameBoost inGameBoost in _appliedInGameBoosts.ToList().Where(inGameBoost => inGameBoost.BoostIsApplied))
			{
				inGameBoost.Deactivate();
				_appliedInGameBoosts.Remove(inGameBoost);
			}

			TopBarWindow.Instance.BoostButtonInUse = false;
			CurrentAppliedInGameBoost = null;
		}

		public void ResetLevelModifiers()
		{
			_boostLevelModifiers = new BoostLevelModififiers();
		}

		#region Save Data

		/// <summary>
		/// Must run before any count is accessed, since the BoostTypeToBoostTypeData getter reads
		/// this static saveable.
		/// </summary>
		public static void RegisterSaveSlots()
		{
			_boostSaveable = SaveManager.Instance.Save.RegisterBlobAllPlatforms("Boosts", new BoostDictionarySaveable());
		}

		/// <summary>
		/// Wraps the type-keyed count dictionary for the save system, converting keys to type names
		/// when saving and back to types when loading.
		/// </summary>
		private class BoostDictionarySaveable : Saveable
		{
			private Dictionary<Type, BoostTypeData> _dictionary;

			public BoostDictionarySaveable()
			{
				_dictionary = new Dictionary<Type, BoostTypeData>();
			}

			public override object Value
			{
				get { return _dictionary; }
				set { _dictionary = (Dictionary<Type, BoostTypeData>)value; }
			}

			public override void InitFromJSON(object deserializedJSON)
			{
				var deserializedDict = (Dictionary<string, object>)deserializedJSON;
				_dictionary = new Dictionary<Type, BoostTypeData>(deserializedDict.Count);
				foreach (var kvp in deserializedDict)
				{
					// Each key is resolved by its full name within the executing assembly.
					Type key = System.Reflection.Assembly.GetExecutingAssembly().GetType(kvp.Key);
					var data = new BoostTypeData();
					data.InitFromJSON(kvp.Value);

					_dictionary.Add(key, data);
				}
			}

			public override object GetSerializableData()
			{
				// Keys are written with Type.ToString(), which gives the full name that
				// InitFromJSON looks up again.
				return _dictionary.ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value.GetSerializableData());
			}

			public override bool Equals(Saveable other)
			{
				var o = other as BoostDictionarySaveable;
				if (o != null)
				{
					// Compares entries in enumeration order, by key and by BoostTypeData
					// reference, since BoostTypeData does not override Equals.
					return _dictionary.SequenceEqual(o._dictionary);
				}

				return false;
			}
		}

		/// <summary>
		/// Stores the count for one type, split into a permanent part and a tutorial part; only the
		/// permanent part is serialized.
		/// </summary>
		private class BoostTypeData : IJSONSerializable
		{
			private int _count;
			private int _tutorialCount;
			private Type _boostType;

			public BoostTypeData()
			{ }

			public BoostTypeData(Type boostType, int count = 0)
			{
				Init(boostType, count);
			}

			/// <summary>
			/// The total owned; for example, 2 bought plus 1 from a tutorial gives 3.
			/// </summary>
			public int Count
			{
				get { return _count + _tutorialCount; }
			}

			/// <summary>
			/// Tutorial awards go to a separate count; every other source adds to the permanent
			/// count.
			/// </summary>
			public void Add(int numberToAdd, BoostSource source)
			{
				if (source != BoostSource.tutorial)
				{
					_count += numberToAdd;
				}
				else
				{
					_tutorialCount += numberToAdd;
				}
			}

			public void TutorialComplete()
			{
				_count += _tutorialCount;
				_tutorialCount = 0;
			}

			/// <summary>
			/// Tutorial boosts are spent first; for example, with 2 permanent and 1 tutorial, one
			/// use leaves 2 permanent and 0 tutorial.
			/// </summary>
			public void WasActivated()
			{
				if (_tutorialCount > 0)
				{
					_tutorialCount--;
				}
				else
				{
					_count--;
				}
			}

			private void Init(Type boostType, int count)
			{
				_boostType = boostType;
				_count = count;
			}

			/// <summary>
			/// Restores only the type and the count, so the tutorial count starts at zero after a
			/// load.
			/// </summary>
			public void InitFromJSON(object deserializedJSON)
			{
				var asDict = (Dictionary<string, object>)deserializedJSON;

				string typeString = (string)asDict["type"];

				Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType(typeString);

				int count = Convert.ToInt32(asDict["count"]);

				Init(type, count);
			}

			public object GetSerializableData()
			{
				var dict = new Dictionary<string, object>();
				dict["count"] = _count;
				dict["type"] = _boostType;

				return dict;
			}

			public override string ToString()
			{
				return string.Format("Type: {0}, count: {1}", _boostType, _count + _tutorialCount);
			}
		}
		#endregion
	}
}
