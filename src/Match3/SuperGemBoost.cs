/*
 * Provides a pre-game boost that asks the level modifiers to turn a tweakable number of gems into
 * super gems at the start. Deactivate asks them to undo the same count. The completion callback is
 * handed to the modifiers, so they decide when it fires.
 */
namespace Match3
{
   using System;

   /// <summary>
   /// Super Gem Boost
   /// - Add initial super gem gameobject to the board
   /// </summary>
   public class SuperGemBoost : Boost, IPreGameBoost
   {
      private readonly SuperGemSettings _settings;
      protected BoostManager.BoostSource _boostSource;
      public SuperGemBoost()
      {
         this._settings = new SuperGemSettings();
      }

      public void Activate(BoostLevelModififiers boostLevelModififiers, BoostManager.BoostSource boostSource, Action<Boost, bool> completionCallback)
      {
         this._boostSource = boostSource;
         // The same count and the same boost instance are passed here and in Deactivate, so the
         // removal matches what was added.
         boostLevelModififiers.AddStartingSuperGems(this._settings.NumberOfSuperGems, completionCallback, this);
      }

      public void Deactivate(BoostLevelModififiers boostLevelModififiers)
      {
         boostLevelModififiers.RemoveStartingSuperGems(this._settings.NumberOfSuperGems, this);
      }

      public override Type GetResourceType()
      {
         return typeof(SuperGemBoost);
      }

      public override bool WillBoostButtonCancel()
      {
         return true;
      }

      public override BoostManager.BoostSource GetBoostSource()
      {
         return this._boostSource;
      }
   }
}
