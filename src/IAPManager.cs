/*
 * Fronts Google Play in-app billing for the game: it starts the billing plugin, fetches and caches
 * product details, runs purchases, and hands each successful store purchase on to disk-backed
 * analytics and server receipt checking. Product IDs come from IAPManagerSettings, lowercased, one
 * per PurchaseType. The purchase-succeeded handler stores analytics and queues the receipt only
 * for products already in the cache, which is why Awake requests all hard-currency and sales-pack
 * product data at startup. Update pumps the receipt queue, and the validator's verdict comes back
 * through PurchaseValidated or PurchaseInvalidated, which publish the stored analytics record and
 * delete it.
 */
using System.Collections.Generic;
using SchizoWeb;
using Match3;
using Opencoding.CommandHandlerSystem;

public class IAPManager : DependableSingleton<IAPManager>
{
	public enum PurchaseResult
	{
		FAIL,
		SUCCESS,
		CANCELLED,
		DELAYED_RESULT
	}

	public enum PurchaseType
	{
		HardCurrencyS,
		HardCurrencyM,
		HardCurrencyL,
		HardCurrencyXL,
		HardCurrencyXXL,
		SalesPack1,
		SalesPack2,
		SalesPack3,
		SalesPack4,
		SalesPack5
	}

	public IAPManagerSettings IAPManagerSettings { get; private set; }

	/// <summary>
	/// Boost types that get an IAPBoostSettings entry in SetupBoosts; GetBoostSettings works only
	/// for these.
	/// </summary>
	private Match3.BoostType[] IAP_BOOSTS = new Match3.BoostType[] { Match3.BoostType.HAMMER, Match3.BoostType.EXTRA_TURNS, Match3.BoostType.SUPER_BOOST, Match3.BoostType.PERSISTENT_SHIELD, Match3.BoostType.TELEPORT, Match3.BoostType.SHUFFLE, Match3.BoostType.LOCK_TILE };

	protected IAPManagerSettings _settings = null;
	IAPAnalytics _iapAnalytics = new IAPAnalytics();
	IAPReceiptValidation _iapReceiptValidation = new IAPReceiptValidation();

	/// <summary>
	/// Product details keyed by product ID; a later fetch replaces an earlier entry for the same
	/// ID.
	/// </summary>
	private Dictionary<string, IAPProduct> _productInfoCache = new Dictionary<string, IAPProduct>();
	private Dictionary<Match3.BoostType, IAPBoostSettings> _iapBoostSettings = new Dictionary<Match3.BoostType, IAPBoostSettings>();
	
	protected override void Awake()
	{
		base.Awake();
		CommandHandlers.RegisterCommandHandlers(this);

		// Must be created before GetHardCurrencyProductInfo below, which maps purchase types to
		// IDs through these settings.
		IAPManagerSettings = new IAPManagerSettings();

		SetupBoosts();

		// set the public id, from the Google Play console
		string publicKey =
			"YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		IAP.init( publicKey );

		// Subscribed here and removed in OnDestroy, so a destroyed instance no longer receives
		// purchase events.
		GoogleIABManager.purchaseSucceededEvent += PurchaseSuccessful;

		// Request product data - needed for if we want to change the price string to a cheaper alternative version
		GetHardCurrencyProductInfo( ( products ) => {} );

		Ready();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		CommandHandlers.UnregisterCommandHandlers(this);
		GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccessful;
	}

	public void GetProductInfo( string[] productIDs, System.Action<List<IAPProduct>> completionHandler )
	{
		Debug.LogFormat( "IAPManager.GetProductInfo {0}", Debug.Color.orange, productIDs != null ? productIDs.Length : 0 );

		// Null or empty input still calls the handler, passing null, so callers must accept a null
		// list; the handler itself must not be null.
		if (productIDs == null || productIDs.Length == 0)
		{
			completionHandler.Invoke( null );
			return;
		}

		// In the editor the requested IDs are ignored and the fixed hard-currency list is returned
		// at once, without waiting.
		if (UnityEngine.Application.isEditor)
		{
			List<IAPProduct> productList = GetEditorHardCurrencyProducts();
			CacheIAPProducts( productList );
			completionHandler.Invoke( productList );
		}
		else
		{
			IAP.requestProductData(productIDs, (List<IAPProduct> products) =>
			{
				CacheIAPProducts( products );
				completionHandler.Invoke( products );
			});
		}
	}

	private void CacheIAPProducts( List<IAPProduct> products )
	{
		if (products != null)
		{
			foreach (var product in products)
			{
				if (product != null)
				{
					_productInfoCache[ product.productId ] = product;
				}
			}
		}
	}

	public void GetHardCurrencyProductInfo( System.Action<List<IAPProduct>> completionHandler )
	{
		GetProductInfo(GetProductIDsForHardCurrency(), completionHandler);
	}

	public void MakePurchase( IAPManager.PurchaseType purchaseType, System.Action<IAPManager.PurchaseType, string, IAPManager.PurchaseResult, string> callback )
	{
		string productID = MapPurchaseTypeToID( purchaseType );

		if (UnityEngine.Application.isEditor)
		{
			callback( purchaseType, productID, IAPManager.PurchaseResult.SUCCESS, string.Empty );
		}
		else
		{
			IAP.purchaseConsumableProduct(productID, ( success, failReason, errorMessage ) =>
			{
				// An ALREADY_OWNED failure is reported as success, and the product is consumed so
				// it can be bought again.
				if ( !success && failReason == IAP.FailReason.ALREADY_OWNED)
				{
					success = true; // We already own it so just say it was successful to consume the user's purchase.
					GoogleIAB.consumeProduct( productID );
				}
				else if ( !success && failReason == IAP.FailReason.ERROR && errorMessage == "Unable to buy item (response: 7:Item Already Owned)" )
				{
					// For seemingly no reason we get an error here sometimes saying we already own the item. It seems two requests to
					// buy an item can be processed describing the same purchase and the second once fails even though we wanted to buy another
					// instance of the item.
					GoogleIAB.consumeProduct( productID );
				}

				// Only SUCCESS or FAIL reach the callback here, and the message argument is always
				// empty; the error-7 branch above consumes the item but still reports FAIL.
				IAPManager.PurchaseResult purchaseResult = success ? PurchaseResult.SUCCESS : PurchaseResult.FAIL;
				callback( purchaseType, productID, purchaseResult, string.Empty );
			});
		}
	}
	
	public string MapPurchaseTypeToID( IAPManager.PurchaseType purchaseType )
	{
		switch (purchaseType)
		{
			// IDs are lowercased, so each settings value must be non-null or ToLower throws. The
			// default branch is reached only for values outside the enum.
			case IAPManager.PurchaseType.HardCurrencyS:  { return IAPManagerSettings.HardCurrencyS.ToLower(); } break;
			case IAPManager.PurchaseType.HardCurrencyM:  { return IAPManagerSettings.HardCurrencyM.ToLower(); } break;
			case IAPManager.PurchaseType.HardCurrencyL:  { return IAPManagerSettings.HardCurrencyL.ToLower(); } break;
			case IAPManager.PurchaseType.HardCurrencyXL:  { return IAPManagerSettings.HardCurrencyXL.ToLower(); } break;
			case IAPManager.PurchaseType.HardCurrencyXXL:  { return IAPManagerSettings.HardCurrencyXXL.ToLower(); } break;
			case IAPManager.PurchaseType.SalesPack1:   { return IAPManagerSettings.SalesPack1.ToLower(); } break;
			case IAPManager.PurchaseType.SalesPack2:   { return IAPManagerSettings.SalesPack2.ToLower(); } break;
			case IAPManager.PurchaseType.SalesPack3:   { return IAPManagerSettings.SalesPack3.ToLower(); } break;
			case IAPManager.PurchaseType.SalesPack4:   { return IAPManagerSettings.SalesPack4.ToLower(); } break;
			case IAPManager.PurchaseType.SalesPack5:   { return IAPManagerSettings.SalesPack5.ToLower(); } break;
			default: return null;
		}
	}

	private string[] GetProductIDsForHardCurrency()
	{
		// Ten IDs in enum order: the five hard-currency packs, then the five sales packs.
		return new [] { 
			MapPurchaseTypeToID( PurchaseType.HardCurrencyS ), 
			MapPurchaseTypeToID( PurchaseType.HardCurrencyM ), 
			MapPurchaseTypeToID( PurchaseType.HardCurrencyL ), 
			MapPurchaseTypeToID( PurchaseType.HardCurrencyXL ), 
			MapPurchaseTypeToID( PurchaseType.HardCurrencyXXL ),
			MapPurchaseTypeToID( PurchaseType.SalesPack1 ),
			MapPurchaseTypeToID( PurchaseType.SalesPack2 ),
			MapPurchaseTypeToID( PurchaseType.SalesPack3 ),
			MapPurchaseTypeToID( PurchaseType.SalesPack4 ),
			MapPurchaseTypeToID( PurchaseType.SalesPack5 )
		};
	}

	private List<IAPProduct> GetEditorHardCurrencyProducts()
	{
		string[] productIDs = GetProductIDsForHardCurrency();
		List<IAPProduct> productList = new List<IAPProduct>();

		if (productIDs != null)
		{
			foreach (var productID in productIDs)
			{
				// Editor products reuse the product ID for several constructor fields and fixed
				// text for the rest.
				productList.Add( new IAPProduct( productID, productID, "123", "??123", productID, "en_gb" ) );
			}
		}

		return productList;
	}

	public void PurchaseValidated( string transactionID )
	{
		// The user is tagged as a spender before analytics are published. Publishing throws if the
		// transaction has no stored analytics file.
		SingletonBehaviour<BackendServices>.Instance.SetUserTag( "match3_spender", "true" );

		_iapAnalytics.PublishAnalyticsForTransaction( transactionID, false );
	}

	public void PurchaseInvalidated( string transactionID )
	{
		_iapAnalytics.PublishAnalyticsForTransaction( transactionID, true );
	}

	void Update()
	{
		_iapReceiptValidation.Pump();
	}

	/// <summary>
	/// Purchases for products not in the cache are dropped without storing analytics or queueing a
	/// receipt.
	/// </summary>
	private void PurchaseSuccessful( GooglePurchase transaction )
	{
		IAPProduct product = null;

		if (_productInfoCache.ContainsKey( transaction.productId ))
		{
			product = _productInfoCache[ transaction.productId ];
			_iapAnalytics.StoreAnalyticsData( product, transaction );
			// Analytics must be written before the receipt is queued, because a validation result
			// leads to publishing, which needs the file.
			_iapReceiptValidation.ValidateReceipt( transaction );
		}
	}

	private void SetupBoosts()
	{
		foreach( var boost in IAP_BOOSTS )
		{
			_iapBoostSettings[boost] = new IAPBoostSettings( boost.ToString() );
		}
	}

	public IAPBoostSettings GetBoostSettings( BoostType boostType )
	{
		// Throws KeyNotFoundException for a boost type outside IAP_BOOSTS.
		return _iapBoostSettings[boostType];
	}
}
