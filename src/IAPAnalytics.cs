/*
 * Keeps a JSON record on disk for each store purchase and reports it once the receipt check has
 * decided. StoreAnalyticsData writes a file named after the order ID when a purchase succeeds.
 * PublishAnalyticsForTransaction reads that same file back by transaction ID, sends sale or
 * cheat-sale events, and deletes it. Publishing throws if the file is missing, so storing must
 * happen first for each order.
 */
using System.IO;
using System.Collections.Generic;
using MiniJSON;

public class IAPAnalytics
{
	public IAPAnalytics()
	{
	}

	/// <summary>
	/// Both methods build file paths by appending the order ID straight onto this path, which ends
	/// in a slash.
	/// </summary>
	public string AnalyticsDirectory
	{
		get { return UnityEngine.Application.persistentDataPath + "/iapanalytics/"; }
	}

	public void StoreAnalyticsData( IAPProduct product, GooglePurchase transaction)
	{
		if (!FileSystemUtils.DirectoryExists(AnalyticsDirectory))
		{
			FileSystemUtils.CreateDirectory(AnalyticsDirectory);
		}

		Dictionary<string, string> dataToStore = new Dictionary<string, string>();

		// With no product info, currency and price are stored as empty strings, and that price
		// later parses to zero.
		if (product != null)
		{
			dataToStore["currency"] = product.currencyCode;
			dataToStore["price"] = product.price;
		}
		else
		{
			dataToStore["currency"] = string.Empty;
			dataToStore["price"] = string.Empty;
		}

		dataToStore["productIdentifier"] = transaction.productId;
		dataToStore["transactionIdentifier"] = transaction.orderId;
		dataToStore["receipt"] = transaction.purchaseToken;
		dataToStore["latestLevelStarted"] = SingletonBehaviour<PlayerData>.Instance.LastLevelAttempted;

		string serializedData = Json.Serialize( dataToStore );
		// A second purchase with the same order ID overwrites the earlier record.
		string uniqueFilepath = AnalyticsDirectory + transaction.orderId;

		FileSystemUtils.WriteAllText( uniqueFilepath, serializedData );
	}


	public void PublishAnalyticsForTransaction( string transactionID, bool cheated )
	{
		string analyticsFile = AnalyticsDirectory + transactionID;

		if (!FileSystemUtils.FileExists(analyticsFile))
		{
			throw new System.InvalidOperationException( string.Format( "Trying to publish analytics for transaction {0} but no information is stored on disc", transactionID ) );
		}

		string analyticsData = FileSystemUtils.ReadAllText( analyticsFile );
		Dictionary<string, object> analyticsDictionary = (Dictionary<string, object>)Json.Deserialize( analyticsData );

		// If the price string does not parse, TryParse leaves zero, so the business event reports
		// 0 cents; a price of "1.5" gives 150.
		float priceFloat = 0;
		float.TryParse( (string)analyticsDictionary[ "price" ], out priceFloat );
		int priceCents = (int)(priceFloat * 100);

		if (!cheated)
		{
			GA.API.Business.NewEvent( (string)analyticsDictionary[ "productIdentifier" ], (string)analyticsDictionary[ "currency" ], priceCents );
			SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey( AnalyticDescription.AnalyticType.SALE ), analyticsDictionary );
			AdXManager.SendSaleEvent( priceFloat, (string)analyticsDictionary[ "currency" ] );
		}
		else
		{
			SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey( AnalyticDescription.AnalyticType.CHEAT_SALE ), analyticsDictionary );
		}

		// The file is deleted after publishing, so a second call for the same transaction throws.
		FileSystemUtils.DeleteFile( analyticsFile );
	}
}
