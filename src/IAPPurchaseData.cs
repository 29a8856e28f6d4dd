/*
 * Supplies inspector-assigned textures for purchasable items, keyed either by a purchase type or
 * by a boost type. Both lives purchase types share one texture, and any unmapped value throws.
 */
using UnityEngine;
using Match3;
using System;

public class IAPPurchaseData : DependableSingleton<IAPPurchaseData>
{
	public Texture2D _ShuffleIAPTexture;
	public Texture2D _LifeIAPTexture;
	public Texture2D _PreTurnsIAPTexture;
	public Texture2D _FreezerIAPTexture;
	public Texture2D _RainbowIAPTexture;
	public Texture2D _PlayOnTimeIAPTexture;
	public Texture2D _PlayOnTurnsIAPTexture;
	public Texture2D _TeleportIAPTexture;
	public Texture2D _HammerIAPTexture;
	public Texture2D _LockTileIAPTexture;
	public Texture2D _ShieldIAPTexture;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Signals readiness straight after base setup, since the textures are assigned in the
		// inspector and nothing needs loading.
		Ready();
	}
	
	public Texture GetTextureFor(InGameCurrencyItemPurchaser.PurchaseType purchaseType)
	{
		switch(purchaseType)
		{
			case InGameCurrencyItemPurchaser.PurchaseType.LivesNotLoggedIn:
				return _LifeIAPTexture;
			case InGameCurrencyItemPurchaser.PurchaseType.Lives:
				return _LifeIAPTexture;
			// Purchase types other than the two lives entries have no texture here and throw.
			default:
				throw new Exception("Not Implemented");
		}
	}
	
	public Texture GetTextureFor(BoostType boostType)
	{
		switch(boostType)
		{
			case BoostType.SHUFFLE:
				return _ShuffleIAPTexture;
			case BoostType.EXTRA_TURNS:
				return _PreTurnsIAPTexture;
			case BoostType.SUPER_BOOST:
				return _RainbowIAPTexture;
			case BoostType.TELEPORT:
				return _TeleportIAPTexture;
			case BoostType.HAMMER:
				return _HammerIAPTexture;
			case BoostType.LOCK_TILE:
				return _LockTileIAPTexture;
			case BoostType.PERSISTENT_SHIELD:
				return _ShieldIAPTexture;
			// Boost types without a case, for example any not listed above, throw rather than
			// returning null.
			default:
				throw new Exception("Not Implemented");
		}
	}
}
