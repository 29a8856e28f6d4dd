/*
 * A board-input boost that waits for the player to tap a gem or tile that can be hammered, asks
 * the model to hammer it, and finishes when a HammerBoostUsedEvent comes back. Activate stores the
 * model and the completion callback and resets the phase. BoardTouch moves the phase to
 * ACTIVATING. OnBoardEventViewed passes the event's Success to the callback, through which
 * BoostManager spends a count and deactivates this boost.
 */
using System;
using CommonTypes;

namespace Match3
{
	public class HammerBoost : Boost, IInGameBoost
	{
		public enum HammerBoostPhase
		{
			NOTHING_SELECTED,
			ACTIVATING
		}
		
		private ModelInterface _modelInterface = null;
		private Action<IInGameBoost, bool> _completionCallback = null;
		private BoostManager.BoostSource _boostSource;

		public HammerBoostPhase Phase { get; private set; }
		
		public HammerBoost()
		{
		}
		
		public int GetPhase()
		{
			return (int) Phase;
		}

		public bool BoostIsApplied
		{ get; set; }


		public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
		{
			_modelInterface = modelInterface;
			_completionCallback = completionCallback;
			_boostSource = boostSource;
			Phase = HammerBoostPhase.NOTHING_SELECTED;
			BoostIsApplied = true;
		}

		public void Deactivate()
		{
			// The boost also removes itself from BoostManager's list, which
			// DeactivateAppliedInGameBoost leaves to the boost.
			BoostIsApplied = false;
			TopBarWindow.Instance.BoostButtonInUse = false;
			BoostManager.Instance.RemoveAppliedInGameBoost(this);
		}

		public void BoardTouch(Vector2Int position, GemView gem, TileView tile)
		{
			// A tap on a gem or tile outside the visible bounds is ignored without any error hint.
			if ((gem != null && !gem.IsWithinVisibleBounds) || (tile != null && !tile.IsWithinVisibleBounds))
			{
				return;
			}

			bool error = true;
			// Either a gem or a tile at the cell that can be hammered is enough to send the hammer
			// to the model.
			if ((gem != null && GemUtils.CanBeHammered(gem.GemInfo.Type)) || (tile != null && TileUtil.CanBeHammered(tile.TileType)))
			{
				error = false;
				_modelInterface.UseHammerBoost(position, 1);
				Phase = HammerBoostPhase.ACTIVATING;
				TopBarWindow.Instance.BoostButtonInUse = true;
			}

			// The error hint appears only for an occupied tile, and only when the top bar and its
			// helper exist.
			if (error && TopBarWindow.Instance != null && TopBarWindow.Instance.BoostUsageHelper != null)
			{
				if(tile != null && TileUtil.IsOccupied(tile.TileType))
					TopBarWindow.Instance.BoostUsageHelper.ShowBoostNotifyError(position);
			}
		}

		public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
		{
			// Any other event type is ignored, so the boost stays applied until the hammer result
			// arrives.
			HammerBoostUsedEvent boostUsedEvent = modelChangedEvent as HammerBoostUsedEvent;
			if (boostUsedEvent != null)
			{
				_completionCallback(this, boostUsedEvent.Success);
			}
		}

		public override System.Type GetResourceType()
		{
			return typeof(HammerBoost);
		}
		
		public override bool WillBoostButtonCancel()
		{
			return true;
		}
		
		public override BoostManager.BoostSource GetBoostSource()
		{
			return _boostSource;
		}
		
		public BoostUsageType GetBoostUsage()
		{
			return BoostUsageType.BOARD_INPUT;
		}
	}


}
