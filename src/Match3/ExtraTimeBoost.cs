using CommonTypes;

public class ExtraTimeSettings
{
	public TweakAutoRegister _tweakAutoRegister;

	public ExtraTimeSettings()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "ExtraTime");
	}

	[InspectorValue("TimeToAdd", "Time added when boost is used")]
	public float TimeToAdd { get; private set; }
}

namespace Match3
{
	using System;

	// Shared code for both the legacy first method and the new method
	public abstract class ExtraTimeBoost : Boost
	{
		public ExtraTimeSettings _settings;
		protected BoostManager.BoostSource _boostSource;

		public ExtraTimeBoost()
		{
			_settings = new ExtraTimeSettings();
		}

		/// <summary>
		/// Both variants spend from the same ExtraTimeBoost count.
		/// </summary>
		public override Type GetResourceType()
		{
			return typeof (ExtraTimeBoost);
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
	public class PreGameExtraTimeBoost : ExtraTimeBoost, IPreGameBoost
	{
		public PreGameExtraTimeBoost()
		{
		}

		public void Activate(BoostLevelModififiers boostLevelModififiers, BoostManager.BoostSource boostSource, Action<Boost, bool> completionCallback)
		{
			_boostSource = boostSource;
			boostLevelModififiers.AddExtraTime(_settings.TimeToAdd, completionCallback, this);
		}
		
		public void Deactivate(BoostLevelModififiers boostLevelModififiers)
		{
			boostLevelModififiers.RemoveExtraTime(_settings.TimeToAdd, this);
		}
	}

	// Implementation of the new method to use pre-game boosts
	public class InGameExtraTimeBoost : ExtraTimeBoost, IInGameBoost
	{
		public InGameExtraTimeBoost()
		{

		}
		
		/// <summary>
		/// The callback fires before the source is stored, so the reported source is the default;
		/// BoostIsApplied is never set true here.
		/// </summary>
		public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
		{
			modelInterface.AwardExtraTime(_settings.TimeToAdd, false);
			completionCallback(this, true);
			_boostSource = boostSource;
		}
		
		public void Deactivate()
		{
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
		{ get; set;}

		public BoostUsageType GetBoostUsage()
		{
			return BoostUsageType.ONE_SHOT;
		}
	}
}
