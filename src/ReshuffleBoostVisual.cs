/*
 * Plays the reshuffle boost's animation and moves each gem view to the new grid position given by
 * a BoardReshuffledEvent. PlayAction stores the event, the board view and the callbacks, then
 * starts the animation clip. The clip's events call the Anim__ methods, which move the gems, start
 * and stop the smoke and signal completion. ActionComplete fires only once the clip's completion
 * event has run and the first gem's move has finished. After StopAndCleanup sets _stopping, every
 * update, animation event and gem callback returns early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReshuffleBoostVisual : BoostVisual
{
   protected const float SHUFFLE_TIME = 1.0f; 
   /// <summary>
   /// Animated character tint, which Update copies to the textured plane only when it differs from
   /// _lastColor.
   /// </summary>
   public Color _characterColor       = Color.white;
   public ParticleSystem _smokeParticleSystem;

   private TexturedPlane _texturedPlane;
   /// <summary>
   /// Offset added to the local position in Awake, and only when the device is in portrait
   /// orientation.
   /// </summary>
   [SerializeField] private Vector3 _portraitStartingAdjustment = Vector3.zero;
   private Color _lastColor = Color.white;
   /// <summary>
   /// Both flags must be true before CheckForComplete fires ActionComplete.
   /// </summary>
   private bool _shuffleVisuallyComplete = false;
   private bool _gemsReshuffleFinished = false;
   private Match3.BoardReshuffledEvent _boardReshuffledEvent;
   private Match3.BoardView _boardView;

   private bool _stopping;

   private void Awake()
   {
      this._texturedPlane       = this.GetComponentInChildren<TexturedPlane>();
 
      if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
      {
         Vector3 adjustedPos = this.transform.localPosition + this._portraitStartingAdjustment;
         this.transform.localPosition = adjustedPos;
      } 
   }

   public override void StopAndCleanup()
   {
      this._stopping = true;
      // The callbacks are replaced with no-ops so that no caller code runs once cleanup has
      // started.
      ActionComplete = (a) => { };
      ReadyForDestroying = (a) => { };

      base.StopAndCleanup();
   }

   public void Reset()
   {
      this._smokeParticleSystem.Stop(true);
   }
 
   private void Update()
   {
      if (this._stopping)
      {
         return;
      }
 
      if (this._characterColor != this._lastColor)
      { 
         this._texturedPlane.Tint = this._characterColor;
         this._lastColor = this._characterColor;
      }
   }

   public virtual void PlayAction(Action<BoostVisual> actionComplete, Action<BoostVisual> readyForDestroyAction, Match3.BoardReshuffledEvent boardReshuffledEvent, Match3.BoardView boardView)
   {
      this._boardView = boardView;
      this._boardReshuffledEvent = boardReshuffledEvent;
      // No-op defaults mean the Anim__ handlers never call a null delegate when a caller passes
      // null.
      ActionComplete = (a) => { };
      ReadyForDestroying = (a) => { };

      if (actionComplete != null)
      {
         ActionComplete = actionComplete;
      }

      if (readyForDestroyAction != null)
      {
         ReadyForDestroying = readyForDestroyAction;
      }

      // Only the clip flag is reset here; the gem flag is reset when the gems start moving.
      this._shuffleVisuallyComplete = false;
      animation.Play("ReshuffleBoostAction");
   }

   /// <summary>
   /// Cubic ease-out of the elapsed time, clamped to the range 0..1.
   /// </summary>
   protected virtual float CubicEaseFunction(float timeElapsed, float totalTime)
   {
      // For example, with a total time of 1 and 0.5 elapsed, cubic ease-out gives 1 - 0.5^3 =
      // 0.875.
      return Mathf.Clamp01(GoEaseCubic.EaseOut(timeElapsed, 0, 1, totalTime));
   }

   public void Anim__DoGemReshuffle()
   {
      if (this._stopping)
      {
         return;
      }
 
      this._gemsReshuffleFinished = false;
      GoEaseType _gemMovement = GoEaseType.CubicOut;
      // Only the first gem's move gets a callback that sets _gemsReshuffleFinished; the other gems
      // get a no-op.
      bool firstGemMove = true;

      foreach (KeyValuePair<Match3.GemRef, Match3.BoardReshuffledEvent.GemMoveInformation> entry in this._boardReshuffledEvent.GemMoveInfos)
      {
         Match3.GemRef gemRef = entry.Key;
         Match3.GemView gemView = this._boardView.GetGemViewForGem(gemRef);
         Match3.BoardReshuffledEvent.GemMoveInformation gemReshuffleInfo = this._boardReshuffledEvent.GemMoveInfos[gemRef];
         Vector2 newPixelPos = this._boardView.GetPixelPositionForGridPosition(gemReshuffleInfo.NewPosition);
 
         Action gemMovementFinished = () => {};
         if (firstGemMove)
         {
            firstGemMove = false;
            gemMovementFinished = () =>
            {
               if (this._stopping)
               {
                  return;
               }

               this._gemsReshuffleFinished = true;
               this.CheckForComplete();
            };
         }

         // Every gem moves with cubic ease-out to the pixel position of its new grid cell.
         gemView.MoveToPosition
         (
            newPixelPos, 
            gemMovementFinished, 
            _gemMovement
         );
      }
   }

   public void Anim__PlaySmokeFX()
   {
      if (this._stopping)
      {
         return;
      }

      this._smokeParticleSystem.Play();
   }

   public void Anim__ActionComplete()
   {
      if (this._stopping)
      {
         return;
      }

      this._shuffleVisuallyComplete = true;
      this.CheckForComplete();
   }

   public void Anim__CanBeDestroyed()
   {
      if (this._stopping)
      {
         return;
      }

      // Once the clip reaches this event, the owner is told the visual may be destroyed,
      // independently of ActionComplete.
      ReadyForDestroying(this);
   }

   public void Anim__StopSmokeFX()
   {
      if (this._stopping)
      {
         return;
      }

      this._smokeParticleSystem.Stop(true);
   }

   private void CheckForComplete()
   {
      if (this._stopping)
      {
         return;
      }

      if (this._shuffleVisuallyComplete && this._gemsReshuffleFinished)
      {
         ActionComplete(this);
      }
   }
}
