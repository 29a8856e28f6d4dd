/*
 * Provides a one-shot boost that asks the model to reshuffle the board as soon as it is activated,
 * then marks the boost button as in use. The outcome comes back as a model event. A
 * ShuffleBoostUsedEvent carries whether the reshuffle worked, while a BoardReshuffleFailedEvent
 * always reports failure to the stored callback.
 */
namespace Match3
{
   using System;

   /// <summary>
   /// Reshuffle board
   /// - Reorganises current board state, should result in board changes
   /// </summary>
   public class ReshuffleBoost : Boost, IInGameBoost
   {      
      private Action<IInGameBoost, bool> _completionCallback;
      private BoostManager.BoostSource _boostSource;

      public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
      {
         // No board input is needed, so the reshuffle starts at once; the callback waits for the
         // result event.
         this.BoostIsApplied = true;
         this._completionCallback = completionCallback;
         this._boostSource = boostSource;
         modelInterface.ReshuffleBoard();
         TopBarWindow.Instance.BoostButtonInUse = true;
      }

      public void Deactivate()
      {
         this.BoostIsApplied = false;
         TopBarWindow.Instance.BoostButtonInUse = false;
         BoostManager.Instance.RemoveAppliedInGameBoost(this);
      }

      public void BoardTouch(CommonTypes.Vector2Int position, GemView gem, TileView tile)
      {
      }

      public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
      {
         ShuffleBoostUsedEvent boardShuffleEvent = modelChangedEvent as ShuffleBoostUsedEvent;

         BoardReshuffleFailedEvent boardReshuffleFailedEvent = modelChangedEvent as BoardReshuffleFailedEvent;

         // The failure event is checked only when the event is not a shuffle event.
         if (boardShuffleEvent != null)
         {
            this._completionCallback(this, boardShuffleEvent.ReshuffleSucceeded);
         }
         else if (boardReshuffleFailedEvent != null)
         {
           this._completionCallback(this, false);
         }
      }

      public override Type GetResourceType()
      {
         return typeof(ReshuffleBoost);
      }

      public override bool WillBoostButtonCancel()
      {
         // Returns false, unlike the other in-game boosts shown here, which return true.
         return false;
      }

      public override BoostManager.BoostSource GetBoostSource()
      {
         return this._boostSource;
      }

      public int GetPhase()
      {
         // Fixed at -1 because this boost has no phase enum.
         return -1;
      }

      public bool BoostIsApplied { get; set; }

      public BoostUsageType GetBoostUsage()
      {
         return BoostUsageType.ONE_SHOT;
      }
   }
}
