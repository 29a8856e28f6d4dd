/*
 * Drives a booted GameSession through the shop, purchases, currency conversion, sales packs, offer
 * wall, analytics, push registration and the top bar, checking results against the session's text
 * log and the live singletons. A test runs frames with RunUntil until a condition holds or its
 * span ends, sends clicks and named commands through Do, and matches log lines such as "POST
 * /receiptvalidation/ -> 200". Hard and Soft, SetHard, OpenDiamondShop and LogIn all act on static
 * singletons such as PlayerData.Instance, so they apply to whichever session is running. Each
 * session is disposed by its using block. The offer-wall test gives two sessions one data path, so
 * the second boots with the first one's sign-in.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Shop, purchases, currencies, offer wall, push and analytics, from the boot.</summary>
public class ShopTests {
    /// <summary>
    /// Hard and Soft are looked up through PlayerData.Instance on every read, so they follow the
    /// currently booted session instead of holding a Currency from an earlier one.
    /// </summary>
    static Currency Hard { get { return PlayerData.Instance.Bank.HardCurrency; } }
    static Currency Soft { get { return PlayerData.Instance.Bank.SoftCurrency; } }

    /// <summary>
    /// A null dataPath is passed to GameSession as it is. The wait needs both MainMenu loaded and
    /// the window stack created, because the helpers open windows right after boot. On a timeout
    /// the assertion message is the whole session log.
    /// </summary>
    static GameSession Boot(string dataPath = null) {
        GameSession game = new GameSession(dataPath);
        game.Start();
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu" && WindowStackController.Instance != null), game.Log);
        return game;
    }

    /// <summary>
    /// Moves hard currency to exactly amount by the difference: from 30 to 5 it subtracts 25, from
    /// 5 to 20 it adds 15, and when the amounts are equal it does nothing.
    /// </summary>
    static void SetHard(int amount) {
        if (Hard.Amount > amount) Hard.Subtract(Hard.Amount - amount, "test", "");
        else if (Hard.Amount < amount) Hard.Add(amount - Hard.Amount, "test");
    }

    /// <summary>
    /// Waits both for LoginManager to report a login and for a GET /map request in the log, so the
    /// sync that follows login has started before the test goes on.
    /// </summary>
    static void LogIn(GameSession game) {
        game.Do("click _FacebookButton");
        Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn && game.Log.Contains("GET /map")), game.Log);
    }

    /// <summary>
    /// Counts the non-overlapping occurrences of part. Regex.Escape makes "/" and "." match
    /// literally, so two "POST /receiptvalidation" lines give 2.
    /// </summary>
    static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

    // Opens the diamond shop as the top bar's diamond button does; waits for the store's prices.
    static BuyHardCurrencyUI OpenDiamondShop(GameSession game) {
        BuyHardCurrencyUI.ShowFor(BuyHardCurrencyUI.Mode.BuyCurrency, () => { });
        // The S buy button becomes enabled only once the store's prices have arrived. That is the
        // readiness signal, so the price labels asserted by callers are read after it.
        Assert.True(game.RunUntil(() => BuyHardCurrencyUI.IsUIWindowOpen() && BuyHardCurrencyUI.Instance._BuySButton.GetComponent<UIButton>().isEnabled), game.Log);
        return BuyHardCurrencyUI.Instance;
    }

    [Fact]
    public void DiamondShopListsTheStoreProductsAndAnUnpaidPurchaseAddsNothing() {
        // No purchase is armed with TestMakeNextPurchasePaid here, so clicking S takes the failure
        // path: the failed popup shows and the diamond balance stays the same.
        using (GameSession game = Boot()) {
            BuyHardCurrencyUI shop = OpenDiamondShop(game);
            Assert.Equal("£0.99", shop._BuySSoftPriceLabel.text);
            Assert.Equal("£19.99", shop._BuyXXLSoftPriceLabel.text);
            Assert.True(shop._BuyXXLButton.GetComponent<UIButton>().isEnabled);
            int before = Hard.Amount;

            game.Do("click _BuySButton");
            Assert.True(game.RunUntil(() => IAPFailedPopup.IsUIWindowOpen()), game.Log);
            // A condition that never holds just runs the session for the whole span, here 2, so a
            // late credit or popup would have time to appear before the asserts below.
            game.RunUntil(() => false, 2);
            Assert.Equal(before, Hard.Amount);
            Assert.True(BuyHardCurrencyUI.IsUIWindowOpen());
            Assert.False(PurchasingWaitPopup.IsUIWindowOpen());
            // No receiptvalidation entry in the log shows that the failed purchase never reached
            // the validation endpoint.
            Assert.DoesNotContain("receiptvalidation", game.Log);
            Assert.Equal("The purchase could not be completed.", IAPFailedPopup.Instance._DescriptionLabel.text);
            game.Do("click _DoneButton");
            Assert.True(game.RunUntil(() => !IAPFailedPopup.IsUIWindowOpen()), game.Log);
        }
    }

    [Fact]
    public void PaidPurchaseCreditsOnceAndItsReceiptIsValidated() {
        using (GameSession game = Boot()) {
            // Valid receipt: credited once, validated by the server, SALE analytics and the attribution sale event.
            GooglePurchase paid = IAP.TestMakeNextPurchasePaid("hard_currency_m");
            game.Server.AddValidReceipt(paid.purchaseToken);
            BuyHardCurrencyUI shop = OpenDiamondShop(game);
            // The credited amount is parsed from the M label instead of being fixed in the test,
            // so the later check follows whatever the shop shows.
            int amount = int.Parse(shop._BuyMSoftLabel.text);
            int before = Hard.Amount;
            game.Do("click _BuyMButton");
            Assert.True(game.RunUntil(() => game.Log.Contains("POST /receiptvalidation/ -> 200")), game.Log);
            // Runs 3 more so that a double credit or a second validation request would still show
            // up in the checks below.
            game.RunUntil(() => false, 3);
            Assert.Equal(before + amount, Hard.Amount);
            Assert.False(BuyHardCurrencyUI.IsUIWindowOpen());
            // Exactly one validation request: the paid purchase was validated once and not
            // retried.
            Assert.Equal(1, Count(game.Log, "POST /receiptvalidation"));
            // The business event line must carry the product id, 299 and GBP exactly as they are
            // written here.
            Assert.Contains("business hard_currency_m 299 GBP", game.Log);
            Assert.Contains("design sale ", game.Log);
            Assert.Contains("SendSaleEvent", game.Log);
            // After a successful validation the receipts folder under persistentDataPath holds no
            // files.
            Assert.Empty(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "receipts")));

            // A receipt the server does not know: still credited (nothing is taken back), reported as a cheat, not retried.
            IAP.TestMakeNextPurchasePaid("hard_currency_s");
            // The shop closed after the previous purchase, as asserted above, so it is opened
            // again.
            shop = OpenDiamondShop(game);
            before = Hard.Amount;
            game.Do("click _BuySButton");
            Assert.True(game.RunUntil(() => game.Log.Contains("POST /receiptvalidation/ -> 418")), game.Log);
            // The long span of 15 gives any retry time to show up. The count of 2 below is one
            // request for each purchase.
            game.RunUntil(() => false, 15);
            // The S pack's credit of 50 is fixed here, unlike the M amount, which was read from
            // its label.
            Assert.Equal(before + 50, Hard.Amount);
            Assert.Contains("design cheat_sale", game.Log);
            Assert.Equal(2, Count(game.Log, "POST /receiptvalidation"));
        }
    }

    [Fact]
    public void DelayedPurchasesSettleWhenTheServerConfirms() {
        using (GameSession game = Boot()) {
            // Three stored orders worth 40, 70 and 90. The server marks them complete, fail and
            // pending in that order.
            DelayedPurchaseManager.StoreDelayedPurchase("order-complete", 40);
            DelayedPurchaseManager.StoreDelayedPurchase("order-fail", 70);
            DelayedPurchaseManager.StoreDelayedPurchase("order-pending", 90);
            game.Server.SetDelayedPurchaseStatus("order-complete", "complete");
            game.Server.SetDelayedPurchaseStatus("order-fail", "fail");
            game.Server.SetDelayedPurchaseStatus("order-pending", "pending");
            int before = Hard.Amount;

            LogIn(game); // the sync after login checks them
            // The request for order-pending is awaited as the sign that the check has gone through
            // the stored orders, then 2 more are run for the credit to land.
            Assert.True(game.RunUntil(() => game.Log.Contains("GET /facebook/delayed/order-pending")), game.Log);
            game.RunUntil(() => false, 2);
            // Only the complete order credits diamonds: +40, and neither the 70 nor the 90.
            Assert.Equal(before + 40, Hard.Amount);
            // The failed order is dropped and only the pending one stays in
            // PostponedPurchasesAndValues for a later check.
            Assert.Equal(new[] { "order-pending" }, PlayerData.Instance.PostponedPurchasesAndValues.Keys);
        }
    }

    [Fact]
    public void ItemsBoughtWithInGameCurrencySpendItAndAreRefusedWhenTooPoor() {
        using (GameSession game = Boot()) {
            // Consumes MaxLives lives so the player has none, which the lives count of 0 below
            // confirms.
            for (int i = 0; i < PlayerData.Instance.MaxLives; i++) PlayerData.Instance.ConsumeLife();
            SetHard(5);
            bool bought = false;
            BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), () => { bought = true; PlayerData.Instance.RefillLives(); }); // as the top bar's lives button
            Assert.True(game.RunUntil(() => BuyItemUI.IsUIWindowOpen()), game.Log);
            // A life costs 12 diamonds, which is more than the 5 set just above.
            Assert.Equal("[gem] 12", BuyItemUI.Instance._BuyLabel.text);

            game.Do("click _BuyButton"); // too poor: nothing spent, the diamond shop offers more
            Assert.True(game.RunUntil(() => BuyHardCurrencyUI.IsUIWindowOpen()), game.Log);
            Assert.False(bought);
            Assert.Equal(5, Hard.Amount);
            Assert.Equal(0, PlayerData.Instance.NumberOfLives);

            game.Do("click BuyHardCurrencyUI/_CloseButton");
            Assert.True(game.RunUntil(() => !BuyHardCurrencyUI.IsUIWindowOpen()), game.Log);
            SetHard(20);
            game.Do("click BuyItemUI/_BuyButton");
            Assert.True(game.RunUntil(() => !BuyItemUI.IsUIWindowOpen()), game.Log);
            Assert.True(bought);
            // 20 diamonds less the price of 12 leaves 8, and the callback refilled the lives.
            Assert.Equal(8, Hard.Amount);
            Assert.Equal(PlayerData.Instance.MaxLives, PlayerData.Instance.NumberOfLives);

            // Play-on from the level-failed screen: spent when affordable, refused when not.
            InGameCurrencyItemPriceManager prices = InGameCurrencyItemPriceManager.Instance;
            // The cost and the currency to use are read from the price manager, so the test holds
            // for any configured price or currency.
            int cost = prices.GetItemCost(InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns);
            Currency wallet = prices.GetItemCurrencyToUse(InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns);
            int playOns = 0;
            // Tops the wallet up to cost + 1. For example, with a cost of 9 and 3 held it adds 7
            // to reach 10; the first play-on leaves 1 and the second is refused.
            wallet.Add(cost + 1 - wallet.Amount, "test");
            InGameCurrencyItemPurchaser.Instance.TryPurchaseItem(InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns, () => playOns++);
            InGameCurrencyItemPurchaser.Instance.TryPurchaseItem(InGameCurrencyItemPurchaser.PurchaseType.PlayOnTurns, () => playOns++);
            // Only one of the two calls ran its callback, so a purchase the player cannot afford
            // skips the callback.
            Assert.Equal(1, playOns);
            Assert.Equal(1, wallet.Amount);
        }
    }

    [Fact]
    public void DiamondsConvertToJellybeans() {
        using (GameSession game = Boot()) {
            // 12 diamonds covers the 10 that the S conversion costs and leaves 2, which is below
            // 10 for the second attempt.
            SetHard(12);
            int soft = Soft.Amount;
            InGameCurrencyItemPurchaser.Instance.PurchaseMoreSoftCurrency(); // the top bar's jellybean button
            Assert.True(game.RunUntil(() => BuySoftCurrencyUI.IsUIWindowOpen()), game.Log);
            // The S conversion is labelled as 10 diamonds for 1000 jellybeans; the balance checks
            // below use those two numbers.
            Assert.Equal("10", BuySoftCurrencyUI.Instance._ConvertSSoftLabel.text);
            Assert.Equal("1000", BuySoftCurrencyUI.Instance._ConvertSHardLabel.text);

            game.Do("click _ConvertSButton");
            Assert.True(game.RunUntil(() => !BuySoftCurrencyUI.IsUIWindowOpen()), game.Log);
            Assert.Equal(2, Hard.Amount);
            Assert.Equal(soft + 1000, Soft.Amount);

            // Too few diamonds: nothing changes and the diamond shop opens.
            InGameCurrencyItemPurchaser.Instance.PurchaseMoreSoftCurrency();
            Assert.True(game.RunUntil(() => BuySoftCurrencyUI.IsUIWindowOpen()), game.Log);
            // The window name in the path picks the convert button inside BuySoftCurrencyUI.
            game.Do("click BuySoftCurrencyUI/_ConvertSButton");
            Assert.True(game.RunUntil(() => BuyHardCurrencyUI.IsUIWindowOpen()), game.Log);
            Assert.Equal(2, Hard.Amount);
            Assert.Equal(soft + 1000, Soft.Amount);
        }
    }

    [Fact]
    public void SalesShopListsTheActivePacksAndRefusesOneTooDear() {
        using (GameSession game = Boot()) {
            // 10 diamonds is below the first pack's price of 60, so buying it must be refused.
            SetHard(10);
            SalesUI.SetupAndShow("map-button"); // the map's sales button
            Assert.True(game.RunUntil(() => SalesUI.IsUIWindowOpen()), game.Log);
            // Runs 1 more so the item grid is filled before its children are counted.
            game.RunUntil(() => false, 1);
            SalesItemUI[] items = SalesUI.Instance._ItemGrid.GetComponentsInChildren<SalesItemUI>();
            Assert.Equal(2, items.Length);
            Assert.Equal("Starter bundle", items[0].bundleNameLabel.text);
            Assert.Equal("[gem] 60", items[0].priceLabel.text);

            game.Do("click SalesItem0/buyButton");
            Assert.True(game.RunUntil(() => BuyHardCurrencyUI.IsUIWindowOpen()), game.Log);
            // The refused pack leaves the 10 diamonds as they were and opens the diamond shop
            // instead.
            Assert.Equal(10, Hard.Amount);
        }
    }

    [Fact]
    public void OfferWallStartsForASignedInPlayerAndHasNoOffers() {
        // A fresh temp folder, named with 8 hex characters of a new Guid, is shared by both
        // sessions below so the second one boots with the first one's saved state.
        string data = Path.Combine(Path.GetTempPath(), "game-test-offers-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        using (GameSession game = Boot(data)) {
            // Signed out at the first boot, the offer wall is not loaded.
            Assert.Contains("Not loading SponsorPay", game.Log);
            LogIn(game);
            FB.Logout(); // the next run boots to the main menu
        }
        using (GameSession game = Boot(data)) {
            // At the second boot, signed in from the first session, the offer wall starts and asks
            // for new coins.
            Assert.Contains("[SponsorPay stand-in] Start app", game.Log);
            Assert.Contains("RequestNewCoins", game.Log);
            int before = Hard.Amount;
            BuyHardCurrencyUI shop = OpenDiamondShop(game);
            Assert.True(shop._OfferwallSection.activeSelf);
            game.Do("click _OfferwallButton");
            Assert.Contains("LaunchOfferWall: no offers", game.Log);
            // Forces a poll. The diamond balance stays the same because the wall had no offers.
            SponsorPayHandler.PollForUpdates();
            game.RunUntil(() => false, 1);
            Assert.Equal(before, Hard.Amount);
        }
    }

    [Fact]
    public void AnalyticsStartAtBootAndEventsReachTheServerOnceSignedIn() {
        using (GameSession game = Boot()) {
            Assert.Contains("design session_start", game.Log);
            Assert.Contains("design ga_initialised", game.Log);
            Assert.Contains("AdXManager.CallStatic AppLaunched", game.Log);
            Assert.Contains("design load_complete", game.Log);
            OpenDiamondShop(game);
            Assert.Contains("design payment_funnel", game.Log);
            Assert.DoesNotContain("/events/", game.Log); // queued until signed in

            game.Do("click _CloseButton");
            LogIn(game);
            // After login, the analytics events queued while signed out reach the server, and the
            // server answers each one with 204.
            Assert.True(game.RunUntil(() => game.Log.Contains("/events/payment_funnel -> 204")), game.Log);
            Assert.Contains("/events/session_start -> 204", game.Log);
        }
    }

    [Fact]
    public void PushRegistrationFailsWithoutAPushServiceAndSendsNothing() {
        using (GameSession game = Boot()) {
            // Sends the registration as a named command instead of a click.
            game.Do("RegisterDeviceWithMatch3Backend");
            game.RunUntil(() => false, 1);
            Assert.Contains("setBadgeCount 0", game.Log);
            Assert.Contains("Failed RegisterRemoteForPushNotificationFailed", game.Log);
            // The failed push registration means no device registration request reaches the
            // server.
            Assert.DoesNotContain("/user/device/register", game.Log);
        }
    }

    [Fact]
    public void TopBarOnTheMapShowsTheWallet() {
        using (GameSession game = Boot()) {
            game.Do("click _PlayButton");
            Assert.True(game.RunUntil(() => TopBarWindow.IsUIWindowOpen()), game.Log);
            UILabel hardLabel = TopBarWindow.Instance._HardCurrencyPulsingLabel.GetComponent<UILabel>();
            Assert.Equal(Soft.Amount.ToString(), TopBarWindow.Instance._SoftCurrencyPulsingLabel.GetComponent<UILabel>().text);
            Assert.Equal(PlayerData.Instance.NumberOfLives.ToString(), TopBarWindow.Instance._LivesCountLabel.text);
            Hard.Add(25, "test");
            // The label is polled for up to 10 instead of read at once, because the top bar can
            // take a while to show the new balance.
            Assert.True(game.RunUntil(() => hardLabel.text == Hard.Amount.ToString(), 10), hardLabel.text);
        }
    }
}
