using UnityEngine;

namespace Match3
{
	/// <summary>
	/// Pre-level boost button of the boost selection window: a tap selects the boost for the
	/// coming level, a second tap drops it again. The boost is spent when the level starts.
	/// </summary>
	public class PreGameBoostButton : BoostButton
	{
		public override BoostUsage GetBoostUsageEnum()
		{
			return BoostUsage.PreGame;
		}

		protected override void BoostButtonClicked(GameObject go)
		{
			if (!_enabled)
			{
				return;
			}

			if (!IsVisuallyActive)
			{
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BOOST_SELECT);
				BoostManager.BoostSource source = IsPartOfTutorial ? BoostManager.BoostSource.tutorial : BoostManager.BoostSource.game;
				_boostManager.UseBoostPreGame(_boostActivationType, source);
				IsVisuallyActive = true;
			}
			else
			{
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BOOST_DESELECT);
				_boostManager.UnuseBoostPreGame(_boostActivationType);
				IsVisuallyActive = false;
			}

			base.BoostButtonClicked(go);
		}
	}
}
