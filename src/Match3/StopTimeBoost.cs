/*
 * Provides a one-shot boost that adds the settings' TimeToAdd to the board timer and reports
 * success immediately. Because the callback runs inside Activate, there is no board input or model
 * event to wait for, so Deactivate, BoardTouch and OnBoardEventViewed do nothing.
 */
namespace Match3
{
   using System;

   /// <summary>
   /// Stop time boost
   /// - Add initial start time to the board timer when the boost is used
   /// </summary>
   public class StopTimeBoost : Boost, IInGameBoost
   {
      private readonly StopTimeSettings _settings;
      private BoostManager.BoostSource _boostSource;

      public StopTimeBoost()
      {
         this._settings = new StopTimeSettings();
      }

      public override Type GetResourceType()
      {
         return typeof(StopTimeBoost);
      }

      public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
      {
         this._boostSource = boostSource;

         modelInterface.AwardExtraTime(this._settings.TimeToAdd, true);
         // The callback is called straight after the time is awarded, always with true, and is not
         // stored for later.
         completionCallback(this, true);
      }

      public void Deactivate()
      {
      }

      public void BoardTouch(CommonTypes.Vector2Int position, GemView gem, TileView tile)
      {
      }

      public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
      {
      }

      public int GetPhase()
      {
         return -1;
      }

      public override bool WillBoostButtonCancel()
      {
         return true;
      }

      public bool BoostIsApplied { get; set; }

      public BoostUsageType GetBoostUsage()
      {
         return BoostUsageType.ONE_SHOT;
      }

      public override BoostManager.BoostSource GetBoostSource()
      {
         return this._boostSource;
      }
   }
}
