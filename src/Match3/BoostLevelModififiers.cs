/*
 * Accumulates the extra super gems, moves, time and shield deflects that boosts grant for a level,
 * and keeps callbacks from the boosts that granted them. Each Add method adds to its total and
 * records the callback with its boost only when both are given. Each Remove method subtracts, and
 * when given a boost it drops every recorded callback whose boost has the same resource type. Used
 * then invokes every recorded callback with true and empties the list.
 */
using System;
using System.Collections.Generic;

namespace Match3
{
	public class BoostLevelModififiers
	{
		/// <summary>
		/// Pairs of callback and creating boost, kept in the order they were added.
		/// </summary>
		List<PreGameBoostUseCallback> _preGameBoosts = new List<PreGameBoostUseCallback>();
		/// <summary>
		/// Totals are not clamped; removing more than was added leaves a negative value.
		/// </summary>
		public int ExtraSuperGems{get; private set;}
		public int ExtraMoves{get; private set;}
		public float ExtraTime{get; private set;}
		public int ShieldDeflects{get; private set;}

		public void AddStartingSuperGems(int superGems, Action<Boost, bool> preGameCallback = null, Boost creatingBoost = null)
		{
			if(preGameCallback != null && creatingBoost != null)
			{
				// AddStartingSuperGems(2) with no callback still adds 2, but records nothing for
				// Used to call.
				_preGameBoosts.Add(new PreGameBoostUseCallback(preGameCallback, creatingBoost));
			}
			ExtraSuperGems += superGems;
		}

		public void RemoveStartingSuperGems(int superGems, Boost creatingBoost = null)
		{
			if(creatingBoost != null)
			{
				RemovePreGameBoostCallbacksForBoost(creatingBoost);
			}
			ExtraSuperGems -= superGems;
		}

		void RemovePreGameBoostCallbacksForBoost(Boost boost)
		{
			// Matches by resource type, not by instance, so removing one boost also drops
			// callbacks recorded by other boosts of the same type.
			_preGameBoosts.RemoveAll(obj=>obj.CreatingBoost.GetResourceType() == boost.GetResourceType());
		}

		public void AddExtraTime(float extraTime,
			Action<Boost, bool> preGameCallback = null,
			Boost creatingBoost = null)
		{
			if(preGameCallback != null && creatingBoost != null)
			{
				_preGameBoosts.Add(new PreGameBoostUseCallback(preGameCallback, creatingBoost));
			}
			ExtraTime += extraTime;
		}

		public void RemoveExtraTime(float extraTime, Boost creatingBoost)
		{
			if(creatingBoost != null)
			{
				RemovePreGameBoostCallbacksForBoost(creatingBoost);
			}
			ExtraTime -= extraTime;
		}

		public void AddExtraMoves(int extraMoves,
		                           Action<Boost, bool> preGameCallback = null,
		                           Boost creatingBoost = null)
		{
			if(preGameCallback != null && creatingBoost != null)
			{
				_preGameBoosts.Add(new PreGameBoostUseCallback(preGameCallback, creatingBoost));
			}
			ExtraMoves += extraMoves;
		}

		public void RemoveExtraMoves(int extraMoves, Boost creatingBoost)
		{
			if(creatingBoost != null)
			{
				RemovePreGameBoostCallbacksForBoost(creatingBoost);
			}
			ExtraMoves -=extraMoves;
		}

		public void AddShield(int shieldDeflects,
		                            Action<Boost, bool> preGameCallback = null,
		                            Boost creatingBoost = null)
		{
			if(preGameCallback != null && creatingBoost != null)
			{
				_preGameBoosts.Add(new PreGameBoostUseCallback(preGameCallback, creatingBoost));
			}
			ShieldDeflects +=shieldDeflects;
		}

		public void RemoveShield(int shieldDeflects, Boost creatingBoost = null)
		{
			if(creatingBoost != null)
			{
				RemovePreGameBoostCallbacksForBoost(creatingBoost);
			}
			ShieldDeflects -=shieldDeflects;
		}

		public void Used()
		{
			// Callbacks run in the order they were added.
			foreach( PreGameBoostUseCallback boostCallback in _preGameBoosts)
			{
				boostCallback.Trigger();
			}
			// Cleared after triggering, so a second Used call does not run the same callbacks
			// again.
			_preGameBoosts.Clear();
		}

		//Class to keep track of pre-game boosts that gives the boost a chance to cancel its own addition. For instance, when a pre-game bomber tries to give a bonus, we want to refund them. 
		class PreGameBoostUseCallback
		{
			Action<Boost, bool> _preGameCallback;
			public Boost CreatingBoost{get; private set;}

			public PreGameBoostUseCallback(Action<Boost, bool> callback, Boost boost)
			{
				_preGameCallback = callback;
				CreatingBoost = boost;
			}

		public void Trigger()
			{
				// The flag passed is always true.
				_preGameCallback( CreatingBoost, true );
			}
		}
	}
}
