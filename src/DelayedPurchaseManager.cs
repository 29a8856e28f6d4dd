/*
 * Keeps purchases whose outcome is not yet known in the player's saved data, and settles them
 * later against the game server. The store methods add an entry, keyed by purchase ID, to one of
 * two dictionaries on PlayerData and commit the save at once. SyncDelayedPurchases sends one
 * verification request per stored ID. Each response handler checks both dictionaries for that ID,
 * awards diamonds or sale contents on a "complete" status, and drops the entry on "complete" or
 * "fail". Any other status, or a failed request, leaves the entry in place for the next sync.
 */
using System.Collections.Generic;
using Match3;

public static class DelayedPurchaseManager
{
    /// <summary>
    /// Dictionary.Add throws if the same purchase ID is already stored, so an ID can be postponed
    /// only once until it is settled.
    /// </summary>
    public static void StoreDelayedPurchase(string purchaseID, int diamondValue)
    {
        var playerData = SingletonBehaviour<PlayerData>.Instance;
        if (playerData != null && purchaseID != null && playerData.PostponedPurchasesAndValues != null)
        {
            playerData.PostponedPurchasesAndValues.Add(purchaseID, diamondValue);
            SingletonBehaviour<SaveManager>.Instance.Commit();
        }
    }
    public static void StoreDelayedSalesPurchase(string purchaseID, SaleItemData salesData)
    {
        var playerData = SingletonBehaviour<PlayerData>.Instance;
        if (playerData != null && purchaseID != null && playerData.PostponedPurchasesAndValues != null)
        {
            // The sale item is saved in its string form and rebuilt with SaleItemData.FromString
            // when it is awarded, so the two conversions must round-trip.
            playerData.PostponedSalePurchases.Add(purchaseID, salesData.ToString());
            SingletonBehaviour<SaveManager>.Instance.Commit();
        }
    }

    /// <summary>
    /// Nothing is removed here; entries leave the dictionaries only inside the response handlers
    /// that CheckForPurchaseComplete sets up.
    /// </summary>
    public static void SyncDelayedPurchases()
    {
        var playerData = SingletonBehaviour<PlayerData>.Instance;

        if (playerData != null)
        {
            if (playerData.PostponedPurchasesAndValues != null && playerData.PostponedPurchasesAndValues.Count > 0)
            {
                // Loops over a copy so that a response handler removing an entry from the stored
                // dictionary cannot disturb this enumeration.
                var transactionIDArray = new Dictionary<string, int>(playerData.PostponedPurchasesAndValues);
                foreach (var item in transactionIDArray)
                {
                    CheckForPurchaseComplete(item.Key);
                }
            }
            if (playerData.PostponedSalePurchases != null && playerData.PostponedSalePurchases.Count > 0)
            {
                Dictionary<string, string> SaleTransactionIdArray = new Dictionary<string, string>(playerData.PostponedSalePurchases);
                foreach (var transactionID in SaleTransactionIdArray)
                {
                    // An ID present in both dictionaries gets two requests. The first answer
                    // settles it in both, and the second finds nothing left to do.
                    CheckForPurchaseComplete(transactionID.Key);
                }
            }
        }
    }

    static void CheckForPurchaseComplete(string purchaseID)
    {
        // The request is a GET built from the VerifyDelayedPurchase request type, with the
        // purchase ID as its only argument.
        var verifyPurchaseRequest = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
                                                                BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.VerifyDelayedPurchase, new object[] {purchaseID}),
                                                                HttpMethod.GET,
                                                                true,
                                                                new object[] {ServicesConfig.ApplicationName});
        verifyPurchaseRequest.SuccessCallback = obj =>
            {
                // process response
                var info = obj as Dictionary<string, object>;

                // A response that isn't a dictionary, or that has no status key, is ignored and
                // the purchase stays pending.
                if (info != null && info.ContainsKey("status"))
                {
                    var status = (string)info["status"];

                    bool purchaseIsComplete = false;
                    bool SuccesfullPurchase = false;

                    // Example: "complete" sets both flags, so the purchase is awarded and removed.
                    // "fail" sets only purchaseIsComplete, so it is removed without an award. Any
                    // other value sets neither, so nothing changes or is saved.
                    if (status == "complete")
                    {
                        purchaseIsComplete = true;
                        SuccesfullPurchase = true;
                    }
                    else if (status == "fail")
                    {
                        purchaseIsComplete = true;
                    }

                    //check for postponed purchases
                    if (SingletonBehaviour<PlayerData>.Instance.PostponedPurchasesAndValues != null && SingletonBehaviour<PlayerData>.Instance.PostponedPurchasesAndValues.ContainsKey(purchaseID))
                    {
                        if (SuccesfullPurchase)
                        {
                            // The diamond amount awarded is the value recorded when the purchase
                            // was stored, not anything taken from the response.
                            AwardPostponedDiamondPurchase(SingletonBehaviour<PlayerData>.Instance.PostponedPurchasesAndValues[purchaseID]);
                        }
                        if (purchaseIsComplete)
                        {
                            SingletonBehaviour<PlayerData>.Instance.PostponedPurchasesAndValues.Remove(purchaseID);
                        }

                        if (purchaseIsComplete || SuccesfullPurchase)
                        {
                            SingletonBehaviour<SaveManager>.Instance.Commit();
                        }
                    }
                    //check for postponed sales purchases
                    if (SingletonBehaviour<PlayerData>.Instance.PostponedSalePurchases != null && SingletonBehaviour<PlayerData>.Instance.PostponedSalePurchases.ContainsKey(purchaseID))
                    {
                        if (SuccesfullPurchase)
                        {
                            AwardPostponedSalesPurchase(SaleItemData.FromString(SingletonBehaviour<PlayerData>.Instance.PostponedSalePurchases[purchaseID]));
                        }
                        if (purchaseIsComplete)
                        {
                            SingletonBehaviour<PlayerData>.Instance.PostponedSalePurchases.Remove(purchaseID);
                        }

                        if (purchaseIsComplete || SuccesfullPurchase)
                        {
                            SingletonBehaviour<SaveManager>.Instance.Commit();
                        }
                    }
                }
            };

        // This only logs; the stored entry is kept, so the next SyncDelayedPurchases asks again.
        verifyPurchaseRequest.FailureCallback = (error, response) =>
            {
                Debug.LogError("Failed to check purchase");
            };

        SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(verifyPurchaseRequest);
    }

    static void AwardPostponedDiamondPurchase(int diamondValue)
    {
        SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Add(diamondValue, "postponedPurchase");
    }

    /// <summary>
    /// Also callable from outside this class. The transaction ID combines the sale currently held
    /// by SaleScreenManager with the item's name key; for example, sale ID 12 and key "pack" give
    /// "12_pack". The same ID is passed to every boost grant and to the diamond grant.
    /// </summary>
    internal static void AwardPostponedSalesPurchase(SaleItemData itemData)
    {
        var transactionID = SelfInstantiatingSingleton<SaleScreenManager>.Instance.SaleInfo.SaleId + "_" + itemData.NameKey;
        CheckAndAwardBoost(BoostType.HAMMER, itemData.HammerBoosts, transactionID);
        CheckAndAwardBoost(BoostType.SHUFFLE, itemData.ShuffleBoosts, transactionID);
        CheckAndAwardBoost(BoostType.TELEPORT, itemData.TeleportBoosts, transactionID);
        CheckAndAwardBoost(BoostType.SUPER_BOOST, itemData.RainbowBoosts, transactionID);
        CheckAndAwardBoost(BoostType.LOCK_TILE, itemData.AirDropBoosts, transactionID);
        CheckAndAwardBoost(BoostType.PERSISTENT_SHIELD, itemData.ShieldBoosts, transactionID);
        CheckAndAwardBoost(BoostType.EXTRA_TURNS, itemData.ExtraTurnBoosts, transactionID);
        // Diamonds follow the same rule as boosts: a zero or negative amount grants nothing.
        if (itemData.Diamonds > 0)
        {
            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Add(itemData.Diamonds, transactionID);
        }
    }

    static void CheckAndAwardBoost(BoostType type, int quantity, string transactionId)
    {
        if (quantity > 0)
        {
            SingletonBehaviour<BoostManager>.Instance.AwardBoost(type, BoostManager.BoostSource.sales, quantity, transactionId);
        }
    }
}
