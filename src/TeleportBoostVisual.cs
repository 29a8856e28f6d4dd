/*
 * Plays the teleport boost's animation. Two character objects are placed on the gems named in a
 * GemSwapEvent; on an animation event, the two gem views and the two characters are tweened across
 * to each other's positions. PlayAction stores the event, the board view and the callbacks, then
 * starts the clip, whose events call the Anim__ methods for the landing effects, the swap,
 * completion and destruction. Tweens are kept in _tweens so StopAndCleanup can destroy them, and
 * _stopping makes every later event and tween callback return early.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class TeleportBoostVisual : BoostVisual
{
   /// <summary>
   /// Duration in seconds of each of the four swap tweens, all of which are linear.
   /// </summary>
   protected const float SWAP_TIME = 0.5f;
   public GameObject _CharacterParent1 = null;
   public GameObject _CharacterParent2 = null;
   /// <summary>
   /// Animated tints, which Update pushes to each character's textured plane when they differ from
   /// the last applied value.
   /// </summary>
   public Color _CharacterColor1 = Color.white;
   public Color _CharacterColor2 = Color.white;
   public ParticleSystem _Land1Particle = null;
   public ParticleSystem _Land2Particle = null;

   private TexturedPlane _character1TexturedPlane;
   private TexturedPlane _character2TexturedPlane;
   private Color _lastColor1 = Color.white;
   private Color _lastColor2 = Color.white;
   private Match3.GemSwapEvent  _gemSwapEvent;  
   private Match3.BoardView     _boardView;

   private bool _stopping;
   /// <summary>
   /// Holds every tween started by Anim__SwapGems, so StopAndCleanup can destroy any that are still
   /// running.
   /// </summary>
   private List<GoTween> _tweens = new List<GoTween>();

   private void Awake()
   {
      // Each character parent needs a TexturedPlane among its children, because Update tints them.
      this._character1TexturedPlane = this._CharacterParent1.GetComponentInChildren<TexturedPlane>();
      this._character2TexturedPlane = this._CharacterParent2.GetComponentInChildren<TexturedPlane>();
   }

   public override void StopAndCleanup()
   {
      this._stopping = true;
      foreach (GoTween tween in this._tweens)
      {
         if (tween != null)
         {
            tween.destroy();
         }
      }
      this._tweens.Clear();

      base.StopAndCleanup();
   }

   public void Reset()
   {
      this._Land1Particle.Stop(true);
      this._Land2Particle.Stop(true);
      // Clears the list without destroying the tweens in it.
      this._tweens.Clear();
   }

   private void Update()
   {
      if (this._stopping)
      {
         return;
      }

      if (this._CharacterColor1 != this._lastColor1)
      {
         this._character1TexturedPlane.Tint = this._CharacterColor1;
         this._lastColor1 = this._CharacterColor1;
      }

      if (this._CharacterColor2 != this._lastColor2)
      {
         this._character2TexturedPlane.Tint = this._CharacterColor2;
         this._lastColor2 = this._CharacterColor2;
      }
   }

   public void PlayAction(Action<BoostVisual> actionComplete, Action<BoostVisual> readyForDestroyAction, Match3.GemSwapEvent gemSwapEvent, Match3.BoardView boardView)
   {
      // Once stopped, the visual ignores new requests and keeps its earlier callbacks.
      if (this._stopping)
      {
         return;
      }
     
      this._gemSwapEvent = gemSwapEvent;
      this._boardView = boardView;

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

      // A teleport needs a gem at both ends; a missing second gem throws before any animation
      // starts.
      if (this._gemSwapEvent.SecondaryGemInfo == null)
      {
         throw new InvalidOperationException("Trying to teleport a gem to a tile where there is no gem");     
      }

      Match3.GemView mainGemView = boardView.GetGemViewForGem(this._gemSwapEvent.MainGemInfo.GemRef);
      Match3.GemView secondaryGemView = boardView.GetGemViewForGem(this._gemSwapEvent.SecondaryGemInfo.GemRef);
      // The characters start on top of the two gems, so the swap tweens carry each one to the
      // other's cell.
      this._CharacterParent1.transform.localPosition = mainGemView._GameObject.transform.localPosition;
      this._CharacterParent2.transform.localPosition = secondaryGemView._GameObject.transform.localPosition;

      animation.Play("TeleportBoostAction");
   }

   public void Anim__Play1LandFX()
   {
      if (this._stopping)
      {
         return;
      }

      this._Land1Particle.Play();
   }
   
   public void Anim__Play2LandFX()
   {
      if (this._stopping)
      {
         return;
      }

      this._Land2Particle.Play();
   }

   public void Anim__SwapGems()
   {
      if (this._stopping)
      {
         return;
      }
 
      Match3.GemView mainGemView = this._boardView.GetGemViewForGem(this._gemSwapEvent.MainGemInfo.GemRef);
      Match3.GemView secondaryGemView = this._boardView.GetGemViewForGem(this._gemSwapEvent.SecondaryGemInfo.GemRef);
 
      //Store the gem character locations, so we can swap the game object parent positions
      Vector3 Gem1OriginalLocalPosition = this._CharacterParent1.transform.localPosition;
      Vector3 Gem2OriginalLocalPosition = this._CharacterParent2.transform.localPosition;

      // Board positions are captured before any tween starts, so each gem moves to the other's
      // starting point; for example, gems at (0,0) and (64,0) end at (64,0) and (0,0).
      Vector3 Gem1OriginalPos = (Vector3)mainGemView.position;
      Vector3 Gem2OriginalPos = (Vector3)secondaryGemView.position;

      if (mainGemView != null && secondaryGemView != null)
      {
         //Swap the 2D positions
         this._tweens.Add(
            Go.to(mainGemView, SWAP_TIME, new GoTweenConfig().vector2Prop("position", (Vector2)Gem2OriginalPos)
                                                             .setEaseType(GoEaseType.Linear)
                                                             .onComplete(obj =>
            {
               if (this._stopping)
               {
                  return;
               }

               // When its tween ends, each gem's move is forced to finish, unless cleanup has
               // started.
               mainGemView.ForceMoveComplete();
            })));

         this._tweens.Add(
            Go.to(this._CharacterParent1.transform, SWAP_TIME, new GoTweenConfig().vector3Prop("localPosition", Gem2OriginalLocalPosition)
                                                                                 .setEaseType(GoEaseType.Linear)));

        this._tweens.Add(
            Go.to(secondaryGemView, SWAP_TIME, new GoTweenConfig().vector2Prop("position", (Vector2)Gem1OriginalPos)
                                                                  .setEaseType(GoEaseType.Linear)
                                                                  .onComplete(obj =>
            {
               if (this._stopping)
               {
                  return;
               }

               secondaryGemView.ForceMoveComplete();
            })));

            this._tweens.Add(
            Go.to(this._CharacterParent2.transform, SWAP_TIME, new GoTweenConfig().vector3Prop("localPosition", Gem1OriginalLocalPosition)
                                                                                  .setEaseType(GoEaseType.Linear)));
      }
   }
   
   public void Anim__ActionComplete()
   {
      if (this._stopping)
      {
         return;
      }

      this.CheckForComplete();
   }

   public void Anim__CanBeDestroyed()
   {
      if (this._stopping)
      {
         return;
      }

      ReadyForDestroying(this);
   }

   private void CheckForComplete()
   {
      if (this._stopping)
      {
         return;
      }
      
      // Completion is deferred to a coroutine that waits for the end of the frame before calling
      // ActionComplete.
      this.StartCoroutine(this.ActionCompleteCoroutine());
   }

   private IEnumerator ActionCompleteCoroutine()
   {
      yield return new WaitForEndOfFrame();
      // Checked again after the wait because StopAndCleanup may have run during that frame.
      if (!this._stopping)
      {
         ActionComplete(this);
      }
   }
}
