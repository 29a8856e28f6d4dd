/*
 * In-game boost that stays applied across turns. Activate passes the player's count of this boost
 * to the model as shield charges and records the boost source. Deactivate only clears the applied
 * flag. Board touches and viewed board events are ignored.
 */
using System;

namespace Match3
{
    public class ShieldBoost : Boost, IInGameBoost
    {
        private BoostManager.BoostSource _boostSource;

        public override Type GetResourceType()
        {
            return typeof(ShieldBoost);
        }

        public override bool WillBoostButtonCancel()
        {
            return false;
        }

        public override BoostManager.BoostSource GetBoostSource()
        {
            return _boostSource;
        }

        public BoostUsageType GetBoostUsage()
        {
            return BoostUsageType.PERSISTANT_OVER_TURNS;
        }

        public bool BoostIsApplied { get; set; }

        public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
        {
            // The count is looked up by this boost's own type from the BoostManager singleton.
            modelInterface.ActivateShield(SingletonBehaviour<BoostManager>.Instance.GetCountForBoost(GetResourceType()));
            // Stored so GetBoostSource reports where the last activation came from.
            _boostSource = boostSource;
            BoostIsApplied = true;
        }

        public void Deactivate()
        {
            BoostIsApplied = false;
        }

        public void BoardTouch(CommonTypes.Vector2Int position, GemView gem, TileView tile)
        {
            // not needed
        }

        public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
        {
            // not needed
        }

        public int GetPhase()
        {
            return -1;
        }
    }
}
