/*
 * Provides a shield boost that stays active across turns. Activate turns on the model's shield,
 * with a strength equal to BoostManager's count for this boost type, and marks the boost button as
 * in use. OnBoardEventViewed reports the shield-used result through the callback and frees the
 * button once the shield has been applied. It removes the boost when the shield is taken off or
 * when a deflection leaves it with zero lives.
 */
namespace Match3
{
   using System;

   public class PersistentShieldBoost : Boost, IInGameBoost
   {
      BoostManager.BoostSource _boostSource;

      private Action<IInGameBoost, bool> _completionCallback;
      private ModelInterface _modelInterface;

      public PersistentShieldBoost()
      {
      }

      public override Type GetResourceType()
      {
         return typeof(PersistentShieldBoost);
      }

      public override bool WillBoostButtonCancel()
      {
         return true;
      }

      public override BoostManager.BoostSource GetBoostSource()
      {
         return this._boostSource;
      }

      public void Activate(ModelInterface modelInterface, BoostManager.BoostSource source, Action<IInGameBoost, bool> completionCallback)
      {
         this._modelInterface = modelInterface;
         this._completionCallback = completionCallback;

         // The shield strength is the stored count for the type that GetResourceType returns.
         this._modelInterface.ActivateShield(BoostManager.Instance.GetCountForBoost(this.GetResourceType()));
         this._boostSource = source;
         this.BoostIsApplied = true;

         TopBarWindow.Instance.BoostButtonInUse = true;
      }

      public void Deactivate()
      {
         TopBarWindow.Instance.BoostButtonInUse = true;
         this._modelInterface.DeactivateShield();
      }

      public void BoardTouch(CommonTypes.Vector2Int position, GemView gem, TileView tile)
      {
      }

      public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
      {
         ShieldBoostUsedEvent shieldBoostUsedEvent = modelChangedEvent as ShieldBoostUsedEvent;
         if (shieldBoostUsedEvent != null)
         {
            // The callback fires on the shield-used event, not at activation.
            this._completionCallback(this, shieldBoostUsedEvent.Success);
         }

         ApplyShieldBoostEvent applyShieldBoostEvent = modelChangedEvent as ApplyShieldBoostEvent;
         if (applyShieldBoostEvent != null)
         {
            TopBarWindow.Instance.BoostButtonInUse = false;
         }

         // Both removal paths go through Remove, which unregisters the boost, frees the button and
         // clears BoostIsApplied.
         RemoveShieldBoostEvent removeShieldBoostEvent = modelChangedEvent as RemoveShieldBoostEvent;
         if (removeShieldBoostEvent != null)
         {
            this.Remove();
         }

         ShieldDeflectEvent shieldDeflectEvent = modelChangedEvent as ShieldDeflectEvent;
         // Only a deflection that leaves exactly zero lives ends the boost; for example, going
         // from 2 to 1 keeps the shield, while going from 1 to 0 removes it.
         if (shieldDeflectEvent != null && shieldDeflectEvent.NewLives == 0)
         {
            this.Remove();
         }
      }

      private void Remove()
      {
         BoostManager.Instance.RemoveAppliedInGameBoost(this);
         TopBarWindow.Instance.BoostButtonInUse = false;
         this.BoostIsApplied = false;
      }

      public BoostUsageType GetBoostUsage()
      {
         return BoostUsageType.PERSISTANT_OVER_TURNS;
      }

      public bool BoostIsApplied { get; set; }
   }
}
