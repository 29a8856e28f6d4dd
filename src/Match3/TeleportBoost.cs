/*
 * Lets the player swap two gems on the board through a three-phase touch flow. Activate stores the
 * model and callback and starts at NOTHING_SELECTED. The first touch on a gem and tile that can
 * both be teleported records FirstPosition. A second valid touch on a different cell records
 * SecondPosition, asks the model to teleport the pair and moves to ACTIVATING. OnBoardEventViewed
 * then passes the TeleportBoostUsedEvent's success to the callback.
 */
namespace Match3
{
   using System;

   /// <summary>
   /// Teleport Boost
   /// - Select a 2 valid gem positions on the board and swap the position as if an 'actual' switch has happened
   /// </summary>
   public class TeleportBoost : Boost, IInGameBoost
   {
      private ModelInterface _modelInterface;

      private Action<IInGameBoost, bool> _completionCallback;
      private BoostManager.BoostSource _boostSource;

      public enum TeleportBoostPhase
      {
        NOTHING_SELECTED,
        FIRST_GEM_SELECTED,
        ACTIVATING,
      }

      /// <summary>
      /// Written only by BoardTouch: FirstPosition on the first valid pick, and SecondPosition when
      /// the swap is requested.
      /// </summary>
      public CommonTypes.Vector2Int FirstPosition { get; private set; }
      public CommonTypes.Vector2Int SecondPosition { get; private set; }
      public TeleportBoostPhase Phase { get; private set; }

      public bool BoostIsApplied { get; set; }

      public BoostUsageType GetBoostUsage()
      {
         return BoostUsageType.BOARD_INPUT;
      }

      public int GetPhase()
      {
         return (int)this.Phase;
      }

      public void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback)
      {
         this.Phase = TeleportBoostPhase.NOTHING_SELECTED;
         this.BoostIsApplied = true;

         this._modelInterface = modelInterface;
         this._completionCallback = completionCallback;
         this._boostSource = boostSource;
      }

      public void Deactivate()
      {
         this.BoostIsApplied = false;
         TopBarWindow.Instance.BoostButtonInUse = false;
         BoostManager.Instance.RemoveAppliedInGameBoost(this);
      }

      public void BoardTouch(CommonTypes.Vector2Int position, GemView gem, TileView tile)
      {
         if (gem != null && !gem.IsWithinVisibleBounds && tile != null && !tile.IsWithinVisibleBounds)
         {
            // Don't let the player interact with the top row of gems, that's weird
            return;
         }

         bool showTileMustBeEmptyMessage = true;
      
         // Touches without a gem never change the phase; they can only trigger the occupied-tile
         // error.
         if (gem != null)
         {
            if (this.Phase == TeleportBoostPhase.NOTHING_SELECTED)
            {
               // Both the gem type and the tile type must allow teleporting before a position is
               // accepted.
               if (GemUtils.CanBeTeleported(gem.GemInfo.Type) && TileUtil.CanBeTeleported(tile.TileType))
               {
                  showTileMustBeEmptyMessage = false;
                  this.FirstPosition = position;
                  this.Phase = TeleportBoostPhase.FIRST_GEM_SELECTED;
               }
            }
            else if (this.Phase == TeleportBoostPhase.FIRST_GEM_SELECTED && GemUtils.CanBeTeleported(gem.GemInfo.Type) && TileUtil.CanBeTeleported(tile.TileType))
            {
               showTileMustBeEmptyMessage = false;
               // Touching the first gem again clears the selection, except while a tutorial view
               // is open, where the selection is kept.
               if (position == this.FirstPosition)
               {
                  if (TutorialView.Instance == null || !TutorialView.Instance.IsOpen())
                  {
                     this.Phase = TeleportBoostPhase.NOTHING_SELECTED;
                  }
               }
               else
               {
                  // For example, picking (2,3) and then (4,3) requests a swap of those two cells;
                  // after that the phase is ACTIVATING and later touches reach only the error
                  // check.
                  this.SecondPosition = position;
                  this._modelInterface.TeleportGems(this.FirstPosition, this.SecondPosition);
                  this.Phase = TeleportBoostPhase.ACTIVATING;
                  TopBarWindow.Instance.BoostButtonInUse = true;
               }
            }
         }
         
         // The error appears only when no valid pick was made and the tile is occupied.
         if (showTileMustBeEmptyMessage && TopBarWindow.Instance != null && TopBarWindow.Instance.BoostUsageHelper != null && tile != null && TileUtil.IsOccupied(tile.TileType))
         {
            TopBarWindow.Instance.BoostUsageHelper.ShowBoostNotifyError(position);
         }
      }

      public void OnBoardEventViewed(ModelChangedEvent modelChangedEvent)
      {
         TeleportBoostUsedEvent teleportBoostUsedEvent = modelChangedEvent as TeleportBoostUsedEvent;

         if (teleportBoostUsedEvent != null)
         {
            this._completionCallback(this, teleportBoostUsedEvent.Success);
         }
      }

      public override Type GetResourceType()
      {
         return typeof(TeleportBoost);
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
