using CommonTypes;

public class ExtraMovesSettings
{
	public TweakAutoRegister _TweakAutoRegister;

	public ExtraMovesSettings()
	{
		_TweakAutoRegister = new TweakAutoRegister(this, "Settings", "ExtraMoves");
	}

	[InspectorValue("TurnsToAward", "Turns to award for using this boost.")]
	public int TurnsToAward { get; set; }
}

namespace Match3
{
	using System;

	// Shared code for both the legacy first method and the new method
	public abstract class ExtraMovesBoost : Boost
	{
		public ExtraMovesSettings _settings;
		protected BoostManager.BoostSource _boostSource;

		/// <summary>
		/// Settings are created per instance, so each boost reads the current tweak values.
		/// </summary>
		public ExtraMovesBoost()
		{
			_settings = new ExtraMovesSettings();
		}

		/// <summary>
		/// Both variants report the shared base type, so pre-game and in-game uses spend the same
		/// saved count.
		/// </summary>
		public override Type GetResourceType()
		{
			return typeof(ExtraMovesBoost);
		}

		public override bool WillBoostButtonCancel()
		{
			return true;
		}

		public override BoostManager.BoostSource GetBoostSource()
		{
			return _boostSource;
		}
	}

	// Implementation of the first method to use pre-game boosts the old way
	public class PreGameExtraMovesBoost : ExtraMovesBoost, IPreGameBoost
	{
		public PreGameExtraMovesBoost()
		{
		}

		public void Activate(BoostLevelModififiers boostLevelModififiers, BoostManager.BoostSource boostSource, System.Action<Boost, bool> completionCallback)
		{
			_boostSource = boostSource;
			boostLevelModififiers.AddExtraMoves(_settings.TurnsToAward, completionCallback, this);
		}

		public void Deactivate(BoostLevelModififiers boostLevelModififiers)
		{
			boostLevelModififiers.RemoveExtraMoves(_settings.TurnsToAward, this);
		}
	}

	// Implementation of the new method to use pre-game boosts
	public class InGameExtraMovesBoost : ExtraMovesBoost, IInGameBoost
	{
		public InGameExtraMovesBoost()
		{
			
		}
		
		/// <summary>
		/// The source is stored before the completion callback fires inside Activate, so its
		/// analytics report it.
		/// </summary>
		public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, System.Action<IInGameBoost, bool> completionCallback)
		{
			BoostIsApplied = true;
			_boostSource = boostSource;
			modelInterface.AwardExtraTurns(_settings.TurnsToAward);
			completionCallback(this, true);
		}
		
		public void Deactivate()
		{
			BoostIsApplied = false;
		}

		public void BoardTouch(Vector2Int position, GemView gem, TileView tile)
		{
			// This boost is not a board input boost, so this method should not do anything
		}

		public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
		{
			//boost works entirely on the model with nothing to update
		}

		public int GetPhase()
		{
			// This boost has no phase, so return -1
			return -1;
		}

		public bool BoostIsApplied
		{ get; set; }

		public BoostUsageType GetBoostUsage()
		{
			return BoostUsageType.ONE_SHOT;
		}
	}
}
