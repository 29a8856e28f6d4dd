/*
 * Base for boost buttons. It maps the button's boost type to a resource type, used for counts and
 * awards, and an activation type, which differs between pre-game and in-game use for extra turns
 * and extra time. Update does nothing until Init sets a BoostManager; after that it compares the
 * unlock state and the count with what was last shown. On a change, UpdateCount refreshes the
 * icons and attaches one click handler: instructions when locked, activation when in stock,
 * purchase otherwise. A finished purchase awards the boost and, except for shuffle, activates it
 * at once.
 */
using System;
using UnityEngine;

namespace Match3
{
    public abstract class BoostButton : MonoBehaviour
    {
        private Collider _buttonCollider;

        public UILabel _CountLabel;
        public BoostType _BoostTypeEnum;
        public UISprite _UnlockedIcon;
        public UISprite _LockedIcon;
        public UISprite _StatusIcon;
        public UISprite _BGSprite;
        public bool IsHint;

        protected Type _boostResourceType;
        protected Type _boostActivationType;
        protected BoostManager _boostManager;

        protected bool _enabled = true;
        private bool _unlocked = true;
        private int _prevCount;

        /// <summary>
        /// Detaches the activate and buy handlers so the button stops responding until UpdateCount
        /// attaches one again.
        /// </summary>
        public void Reset()
        {
            UIEventListener listener = UIEventListener.Get(gameObject);
            listener.onClick -= this.BoostButtonClicked;
            listener.onClick -= this.BuyMore;

            IsVisuallyActive = false;
        }

        void OnDestroy()
        {
            Reset();
        }

        /// <summary>
        /// Supplied by each concrete button; it selects the activation type and where
        /// ShowInstruction sends the player.
        /// </summary>
        public abstract BoostUsage GetBoostUsageEnum();

        public bool IsVisuallyActive { get; protected set; }

        public bool IsPartOfTutorial { get; set; }

        private static Type GetResourceBoostType(BoostType boostTypeEnum)
        {
            switch(boostTypeEnum)
            {
                case BoostType.EXTRA_TURNS: return typeof(ExtraMovesBoost);
                case BoostType.EXTRA_TIME: return typeof(ExtraTimeBoost);
                case BoostType.TELEPORT: return typeof(TeleportBoost);
                case BoostType.SHUFFLE: return typeof(ReshuffleBoost);
                case BoostType.FREEZE_TIME: return typeof(StopTimeBoost);
                case BoostType.SUPER_BOOST: return typeof(SuperGemBoost);
                case BoostType.HAMMER: return typeof(HammerBoost);
                case BoostType.PERSISTENT_SHIELD: return typeof(PersistentShieldBoost);
                case BoostType.LOCK_TILE: return typeof(LockTileBoost);
                // Unlisted enum values throw here, which makes Init throw as well.
                default: throw new InvalidOperationException("Boost button has boost type enum set to invalid value " + boostTypeEnum);
            }
        }

		public static Type GetActivationBoostType(BoostType boostType, BoostUsage boostUsage)
        {
            switch(boostType)
            {
                case BoostType.EXTRA_TURNS:
                    // Only extra turns and extra time have separate pre-game and in-game types;
                    // all other boosts match GetResourceBoostType.
                    return boostUsage == BoostUsage.PreGame
						? typeof(PreGameExtraMovesBoost)
                        : typeof(InGameExtraMovesBoost);
                case BoostType.EXTRA_TIME:
                    return boostUsage == BoostUsage.PreGame
						? typeof(PreGameExtraTimeBoost)
                        : typeof(InGameExtraTimeBoost);
                case BoostType.TELEPORT: return typeof(TeleportBoost);
                case BoostType.SHUFFLE: return typeof(ReshuffleBoost);
                case BoostType.FREEZE_TIME: return typeof(StopTimeBoost);
                case BoostType.SUPER_BOOST: return typeof(SuperGemBoost);
                case BoostType.HAMMER: return typeof(HammerBoost);
                case BoostType.PERSISTENT_SHIELD: return typeof(PersistentShieldBoost);
                case BoostType.LOCK_TILE: return typeof(LockTileBoost);
                default: throw new InvalidOperationException("Boost button has boost type enum set to invalid value " + boostType);
            }
        }
        
        public void Init(BoostManager boostManager)
        {
            Reset();

            _boostResourceType = GetResourceBoostType(_BoostTypeEnum);
            _boostActivationType = GetActivationBoostType(_BoostTypeEnum, GetBoostUsageEnum());

            if (_buttonCollider == null)
            {
                _buttonCollider = GetComponent<Collider>();
            }
            _boostManager = boostManager;

            // The count comes from the BoostManager singleton, not from the manager passed in.
            UpdateCount(SingletonBehaviour<BoostManager>.Instance.GetCountForBoost(_boostResourceType));
        }

        public void SetEnabled(bool enabled)
        {
            // Disabling only stores the flag, and the handlers already attached return early on
            // it. Enabling reads the count again so the handler and icons match the current stock.
            _enabled = enabled;
            if(enabled)
            {
                int count = _boostManager.GetCountForBoost(_boostResourceType);
                UpdateCount(count);
            }
        }
        
        protected virtual void Update()
        {
            // Unity object check: until Init assigns a manager the button stays idle.
            if (!_boostManager)
                return;

            // A boost unlocked through the tutorial forces a refresh even when the count hasn't
            // changed.
            bool boostUnlockChange = _unlocked != SingletonBehaviour<TutorialManager>.Instance.IsBoostUnlocked(_BoostTypeEnum);

            if(boostUnlockChange)
            {
                _unlocked = SingletonBehaviour<TutorialManager>.Instance.IsBoostUnlocked(_BoostTypeEnum);
            }

            int count = _boostManager.GetCountForBoost(_boostResourceType);

            if (boostUnlockChange || count != _prevCount)
            {
                // Negative counts are shown as 0; a count of -2 is stored and displayed as 0.
                _prevCount = count > 0 ? count : 0;
                UpdateCount(_prevCount);
            }
        }

        protected void RefreshIcon()
        {
            UpdateIcon(_prevCount);
        }

        public void SimulateClick()
        {
            UIEventListener eventListener = UIEventListener.Get(gameObject);
            // Runs whichever handler UpdateCount attached last.
            eventListener.onClick(gameObject);
        }

        protected virtual void UpdateCount(int count)
        {
            UpdateIcon(count);

            bool showActive = count > 0;
            UIEventListener listener = UIEventListener.Get(gameObject);
            // Removing all three first leaves exactly one handler attached; removing a delegate
            // that isn't attached does nothing.
            listener.onClick -= BoostButtonClicked;
            listener.onClick -= BuyMore;
            listener.onClick -= ShowInstruction;

            // While disabled no handler is added, so clicks do nothing.
            if(_enabled)
            {
                if(!_unlocked)
                {
                    listener.onClick += this.ShowInstruction;
                }
                else if(showActive)
                {
                    listener.onClick += this.BoostButtonClicked;
                }
                else
                {
                    listener.onClick += this.BuyMore;
                }
            }
        }

        public void BuyMore(UnityEngine.GameObject go)
        {
            if (SingletonBehaviour<TopBarWindow>.Instance.BoostButtonInUse || !_enabled)
            {
                return;
            }

            // If boost being purchased is already applied at start of a non-online game, don't allow re-buy
            if (_boostManager.CurrentAppliedInGameBoost != null && _boostManager.CurrentAppliedInGameBoost.GetType() == _boostResourceType)
            {
                return;
            }
            
            MultipleBoostPurchaseUI.SetupAndOpen(_BoostTypeEnum, PurchaseComplete);
        }

        private void PurchaseComplete(int amount)
        {
			BoostManager.BoostSource boostSource;

			// Tutorial takes priority over hint, and hint over game. The tutorial flag is cleared
			// afterwards so only this purchase carries it.
			if (IsPartOfTutorial)
			{
				boostSource = BoostManager.BoostSource.tutorial;
			}
			else if (IsHint)
			{
			    boostSource = BoostManager.BoostSource.hint;
			}
			else
			{
				boostSource = BoostManager.BoostSource.game;
			}

			IsPartOfTutorial = false;
			
			_boostManager.AwardBoost(_boostResourceType, boostSource, amount, string.Empty);

			// Every other boost is activated right after purchase through the normal click path.
			if (_BoostTypeEnum != BoostType.SHUFFLE)
            {
                BoostButtonClicked(gameObject);
            }
        }

        protected void ShowInstruction(GameObject go)
        {
            if(SingletonBehaviour<TopBarWindow>.Instance.BoostButtonInUse || !_enabled)
            {
                return;
            }

            BoostUsage boostUsage = GetBoostUsageEnum();

            // In-game help goes to the top bar helper; pre-game help opens BoostInstructionsUI.
            if(boostUsage == BoostUsage.InGame)
            {
                SingletonBehaviour<TopBarWindow>.Instance.BoostUsageHelper.ShowUnlockedHelper(_BoostTypeEnum);
            }
            else
            {
                BoostInstructionsUI.SetupAndOpen(_BoostTypeEnum, boostUsage);
            }
        }

        protected virtual void BoostButtonClicked(GameObject go)
        {
            if(!_enabled)
            {
                return;
            }

            // The base version only refreshes the display and handler from the current count;
            // concrete buttons can override it.
            int count = _boostManager.GetCountForBoost(_boostResourceType);
            UpdateCount(count);
        }

        protected virtual void UpdateIcon(int count)
        {
            if(_CountLabel != null)
            {
                _CountLabel.FormatFromLocaKey(count);
            }

            // A disabled button shows the locked icon even when its boost is unlocked.
            bool showUnlocked = _unlocked && _enabled;

            if(_UnlockedIcon != null)
            {
                _UnlockedIcon.gameObject.SetActive(showUnlocked);
            }
            
            if(_LockedIcon != null)
            {
                _LockedIcon.gameObject.SetActive(!showUnlocked);
            }

            if(_unlocked)
            {
                if(_StatusIcon != null)
                {
                    // An active boost shows the selected badge and hides the number; each widget
                    // is null-checked because any of them may be left unassigned.
                    _StatusIcon.spriteName = IsVisuallyActive ? "Badge-BoostSelected" : "Badge-BoostNumber";
                }

                if(_CountLabel != null)
                {
                    _CountLabel.gameObject.SetActive(!IsVisuallyActive);
                }
            }
            else
            {
                if(_StatusIcon != null)
                {
                    // Locked boosts always show the locked status and no count, whatever
                    // IsVisuallyActive says.
                    _StatusIcon.spriteName = "BoostStatus_Locked";
                }

                if(_CountLabel != null)
                {
                    _CountLabel.gameObject.SetActive(false);
                }
            }
        }

        public enum BoostUsage
        {
            PreGame,
            InGame
        }
    }
}
