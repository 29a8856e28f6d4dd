/*
 * Handles a boost button used during a level. A click applies the boost when the manager has none
 * of that type, or cancels it when the existing boost says the button cancels. In both cases it
 * then reaches the base click handler. Each frame, Update checks whether a boost of this type is
 * applied and refreshes the icon only when that changes. The background sprite shows disabled,
 * applied or normal per orientation, and ShowHighlight plays a glow for a given time.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controls an IN GAME boost usage button and its sub-components
/// </summary>
namespace Match3
{

	public class InGameBoostButton : BoostButton
	{
		//Button Usage
		private BoostUsageType _boostUsageType;

		[SerializeField]
		private UISprite _HighlightSprite;
		private Animation _highlightAnimation;

		void Awake()
		{
			// The component may be absent. Later uses check for null.
			_highlightAnimation = GetComponent<Animation>();
			_HighlightSprite.gameObject.SetActive(false);
		}

		public override BoostUsage GetBoostUsageEnum()
		{
			return BoostUsage.InGame;
		}

		protected override void BoostButtonClicked(GameObject go)
		{
		// While the top bar reports a boost button in use, the whole click is ignored, including
		// the base handler.
		if (SingletonBehaviour<TopBarWindow>.Instance.BoostButtonInUse) {
			return;
		}

			SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.BOOST_SELECT );
            if( SingletonBehaviour<BoostManager>.Instance.GetBoostByType(_boostActivationType) == null)
            {
                // Buttons flagged as hints report the hint source instead of game.
                BoostManager.BoostSource source = IsHint ? BoostManager.BoostSource.hint : BoostManager.BoostSource.game;
				_boostManager.ApplyInGameBoost( _boostActivationType ,source);
			}
            else if(((Boost)SingletonBehaviour<BoostManager>.Instance.GetBoostByType(_boostActivationType)).WillBoostButtonCancel())
            {
				_boostManager.DeactivateAppliedInGameBoost(_boostActivationType);
				SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.BOOST_DESELECT );
				
				// Update the Icon
				int currCount = _boostManager.GetCountForBoost( _boostResourceType );
				UpdateCount( currCount );
			}

			// Continue with the Boost Button Pressed
			base.BoostButtonClicked(go);
		}

		protected override void Update()
		{
			base.Update();
			bool prevActiveState = IsVisuallyActive;
			IInGameBoost boost = SingletonBehaviour<BoostManager>.Instance.GetBoostByType(_boostActivationType);
			// Visually active only when a boost of this type exists and is applied.
			IsVisuallyActive = (boost != null) && boost.BoostIsApplied;
			if ( prevActiveState != IsVisuallyActive )
			{
				RefreshIcon();
			}
		}
	
		#region Misc Update Methods

		protected override void UpdateIcon( int count )
		{
			base.UpdateIcon( count );

			// Update the Sprites
			UpdateSelectionImage();
		}

		private string GetNormalBGSpriteName() {
			switch (DeviceManager.Instance.Orientation)
			{
			case DeviceManager.OrientationType.LANDSCAPE:
				return "BoostBackingiPad_TopBar";
			case DeviceManager.OrientationType.PORTRAIT:
				return "BoostBacking_TopBar";
			}
			// An orientation outside both cases gives an empty sprite name. The two getters below
			// do the same.
			return string.Empty;
		}

		private string GetVisuallyActiveBGSpriteName()
		{
			switch (DeviceManager.Instance.Orientation)
			{
			case DeviceManager.OrientationType.LANDSCAPE:
				return "BoostIndicatoriPad_Icon";
			case DeviceManager.OrientationType.PORTRAIT:
				return "BoostIndicator_Icon";
			}
			return string.Empty;
		}

		private string GetDisabledBGSpriteName()
		{
			switch (DeviceManager.Instance.Orientation)
			{
			case DeviceManager.OrientationType.LANDSCAPE:
				return "BoostIndicatoriPad_IconDisabled";
			case DeviceManager.OrientationType.PORTRAIT:
				return "BoostIndicator_IconDisabled";
			}
			return string.Empty;
		}

		/// <summary>
		/// Disabled takes priority over applied, and applied over normal. Nothing happens without a
		/// background sprite.
		/// </summary>
		private void UpdateSelectionImage() {
			if (_BGSprite == null) return;
			if (!_enabled)
			{
				_BGSprite.spriteName = GetDisabledBGSpriteName();
			}
			else if (IsVisuallyActive)
			{
				_BGSprite.spriteName = GetVisuallyActiveBGSpriteName();
			}
			else
			{
				_BGSprite.spriteName = GetNormalBGSpriteName();
			}
		}

		public void ShowHighlight( float duration )
		{
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.HINT_GLOW);
			if (_HighlightSprite != null)
			{
				_HighlightSprite.gameObject.SetActive(true);
			}

			// Landscape plays the base clip, and portrait appends "_portrait".
			string animName = "BoostButtonHighlight";
			if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
			{
				animName += "_portrait";
			}
			if (_highlightAnimation != null)
			{
				_highlightAnimation.Play(animName);
			}

			// Each call starts its own timer. Whichever timer ends first hides the highlight and
			// stops the animation.
			this.StartCoroutine(this.WaitAndHideHighlight(duration));
		}

		private IEnumerator WaitAndHideHighlight( float duration )
		{
			yield return new WaitForSeconds( duration );

			if (_HighlightSprite != null)
			{
				_HighlightSprite.gameObject.SetActive(false);
			}

			if (_highlightAnimation != null)
			{
				_highlightAnimation.Stop();
			}
		}

		#endregion

	}

}
