/*
 * Lets the player pick a glump-spawner tile or a creep-spawner gem, then asks the model to lock
 * that position for a number of moves taken from the settings. Activate stores the model, source
 * and callback and starts at NOTHING_SELECTED. The first valid BoardTouch requests the lock and
 * moves the phase to ACTIVATING. OnBoardEventViewed then waits for the model's
 * LockTileBoostUsedEvent and reports its success through the stored callback.
 */
namespace Match3
{
   using System;

   /// <summary>
   /// Lock Tile Boost
   /// - Should selected position contain a glump spawner, clear it and lock it for X moves
   /// - Also works on creep spawners
   /// </summary>
   public class LockTileBoost : Boost, IInGameBoost
   {
      /// <summary>
      /// Supplies LockTileCount, the number of moves the tile stays locked; it is created in the
      /// constructor.
      /// </summary>
      public LockTileSettings _settings;
      private ModelInterface  _modelInterface;

      /// <summary>
      /// Set by Activate and called once the lock result event has been viewed.
      /// </summary>
      private Action<IInGameBoost, bool> _completionCallback;
      private BoostManager.BoostSource   _boostSource;

      public LockTileBoost()
      {
         this._settings = new LockTileSettings();
      }

      public enum LockTileBoostPhase
      {
         NOTHING_SELECTED,
         ACTIVATING,
      }

      public override Type GetResourceType()
      {
         return typeof(LockTileBoost);
      }

      public override bool WillBoostButtonCancel()
      {
         return true;
      }

      public override BoostManager.BoostSource GetBoostSource()
      {
         return this._boostSource;
      }

      public BoostUsageType GetBoostUsage()
      {
         return BoostUsageType.BOARD_INPUT;
      }

      public bool BoostIsApplied { get; set; }

      public LockTileBoostPhase Phase { get; private set; }

      public int GetPhase()
      {
         return (int)this.Phase;
      }

      public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
      {
         this.Phase      = LockTileBoostPhase.NOTHING_SELECTED;
         this.BoostIsApplied = true;

         this._completionCallback = completionCallback;
         this._modelInterface     = modelInterface;
         this._boostSource        = boostSource;
      }

      public void Deactivate()
      {
         this.BoostIsApplied = false;
         TopBarWindow.Instance.BoostButtonInUse = false;
         BoostManager.Instance.RemoveAppliedInGameBoost(this);
      }

      public void BoardTouch(CommonTypes.Vector2Int position, GemView gem, TileView tile)
      {
         bool showTileMustBeEmptyMessage = true;
         // A touch counts only on a glump-spawner tile or on a creep-spawner gem; anything else
         // falls through to the error check below.
         if ((tile != null && TileUtil.IsGlumpSpawner(tile.TileType) || (gem != null && gem.GemInfo.Type == GemType.CREEP_SPAWNER)))
         {
            // Only the first valid touch requests a lock; once the phase is ACTIVATING, further
            // spawner touches skip the lock and can show the error instead.
            if(this.Phase == LockTileBoostPhase.NOTHING_SELECTED)
            {
               showTileMustBeEmptyMessage = false;
               this.Phase = LockTileBoostPhase.ACTIVATING;
               this._modelInterface.LockTile(position, this._settings.LockTileCount);
               TopBarWindow.Instance.BoostButtonInUse = true;
            }
         }
         
         // The error appears only for occupied tiles, so touches on empty tiles are ignored
         // without feedback.
         if(showTileMustBeEmptyMessage && TopBarWindow.Instance != null && TopBarWindow.Instance.BoostUsageHelper != null && tile != null && TileUtil.IsOccupied(tile.TileType))
         {
            TopBarWindow.Instance.BoostUsageHelper.ShowBoostNotifyError(position);
         }
      }

      public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
      {
         LockTileBoostUsedEvent lockTileBoostUsedEvent = modelChangedEvent as LockTileBoostUsedEvent;

         if (lockTileBoostUsedEvent != null)
         {
            // A failed lock shows the error at the event's position and leaves BoostIsApplied
            // true, while a successful one clears it; either way the callback receives the result.
            if(!lockTileBoostUsedEvent.Success && TopBarWindow.Instance != null && TopBarWindow.Instance.BoostUsageHelper != null)
            {
               TopBarWindow.Instance.BoostUsageHelper.ShowBoostNotifyError(lockTileBoostUsedEvent.Position);
            }
            else
            {
               this.BoostIsApplied = false;
            }

            this._completionCallback(this, lockTileBoostUsedEvent.Success);
         }
      }
   }
}
