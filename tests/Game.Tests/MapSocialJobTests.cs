/*
 * Drives the booted game through the area map's HUD, camera drag, tappable easter egg, friend
 * tokens, level popup, profile picture and game-completed screen, one xUnit fact per behaviour.
 * Most facts start from Map, which boots, optionally logs in, records one-star scores for the
 * given levels, loads the first scene as Play does and waits until the area map takes taps with
 * its top bar open. Every step goes through GameSession: Do sends named clicks, keys or drags,
 * RunUntil steps frames until a condition holds or time runs out and reports which, and Log
 * becomes the failure message. Each fact opens its own session in a using block, so none shares
 * state with another.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test per job of the map HUD, camera and social views (C5, D2, D5, D6, D7, D8, E2, J4, J6, J9).</summary>
public class MapSocialJobTests {
    /// <summary>
    /// Ids of the two test friends: the selector test expects the invite to go to FriendTwo and the
    /// currency request to FriendOne, and the popup test expects FriendOne's score.
    /// </summary>
    const string FriendOne = "100000000000002", FriendTwo = "100000000000003";

    // Boots to the main menu, records level scores, then goes to the map as Play does.
    internal static GameSession Map(bool login, params string[] levels) {
        var game = ServerTests.Boot(new GameSession());
        if (login) ServerTests.Login(game);
        foreach (string level in levels) PlayerData.Instance.RegisterNewScore(new Stage(level, 1000, 1), true);
        SceneLoadingUtils.LoadIntoFirstScene(true);
        // Asserting RunUntil's result turns a hang into a failure that carries the session log.
        Assert.True(game.RunUntil(() => MapArea.Instance != null && MapArea.Instance.CanBeInteractedWith && TopBarWindow.IsUIWindowOpen()), game.Log);
        // A condition that never holds makes RunUntil run the full 2.5 seconds so arrival walks
        // and popups settle; its result is ignored.
        game.RunUntil(() => false, 2.5f);
        return game;
    }

    /// <summary>
    /// Reaches the HUD through its root component, so it works only while an area map scene is
    /// loaded.
    /// </summary>
    static MapUI Hud() { return UnityEngine.Object.FindObjectOfType<MapUIRoot>().MapUI; }

    [Fact]
    public void WorldMapButtonOnACompletedAreaLoadsTheWorldMap() {
        // Boots without Map because a completed area sends Play to the world map instead of an
        // area.
        using (var game = ServerTests.Boot(new GameSession())) {
            // Four levels plus Gate1, each at 3 stars, mark Area1 as done.
            foreach (string level in new[] { "001", "002", "003", "004", "Gate1" }) PlayerData.Instance.RegisterNewScore(new Stage(level, 1000, 3), true);
            SceneLoadingUtils.LoadIntoFirstScene(true);
            Assert.True(game.RunUntil(() => WorldMap.Instance != null && WorldMap.Instance.CanBeInteractedWith), game.Log);
            game.Do("click WorldMap/Area1");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Area1" && MapArea.Instance != null && MapArea.Instance.CanBeInteractedWith), game.Log);
            // The token walks to the opened gate and its window opens; closed, the map takes taps again.
            Assert.True(game.RunUntil(() => GateUI.IsUIWindowOpen()), game.Log);
            // The gate window has to be closed before the HUD button can be tapped.
            GateUI.CloseUIWindow();
            Assert.True(game.RunUntil(() => !GateUI.IsUIWindowOpen() && MapArea.Instance.CanBeInteractedWith), game.Log);
            // On a completed area the world map button is shown, unlike the fresh area of the next
            // fact.
            Assert.True(Hud()._WorldMapButton.activeSelf);
            game.Do("click MapUI_portrait(Clone)/_WorldMapButton");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "WorldMap_Portrait" && WorldMap.Instance != null), game.Log);
        }
    }

    [Fact]
    public void MapHudLogsInThenOffersInviteAndOpensTheInbox() {
        // Logged out with only 001 at one star.
        using (var game = Map(false, "001")) {
            MapUI hud = Hud();
            // Logged out, only the login button shows; invite, inbox and world map stay hidden.
            Assert.True(hud._FacebookLoginButton.activeSelf);
            Assert.False(hud._InviteFriendsButton.activeSelf);
            Assert.False(hud._MessageInboxButton.activeSelf);
            Assert.False(hud._WorldMapButton.activeSelf);
            Assert.Equal("1", hud._AreaMapStarsCurrentCountLabel.text);
            game.Do("click MapUI_portrait(Clone)/_FacebookLoginButton");
            // Waits for both the login and the invite button, since the HUD updates after the
            // login completes.
            Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn && hud._InviteFriendsButton.activeSelf), game.Log);
            // One more second lets the rest of the HUD catch up before the hidden and shown
            // buttons are checked.
            game.RunUntil(() => false, 1);
            Assert.False(hud._FacebookLoginButton.activeSelf);
            Assert.True(hud._MessageInboxButton.activeSelf);
            // These two compare with live state rather than fixed values, so they hold for any
            // inbox size and any level that unlocks the sales shop.
            Assert.Equal(MessageInboxManager.Instance.NumberOfMessages > 0, hud._MessageNotification.activeSelf);
            Assert.Equal(PlayerData.Instance.LevelCompleted(SaleScreenManager.Instance.SaleInfo.LevelToUnlockSalesShop), hud._SalesButton.activeSelf);
            game.Do("click MapUI_portrait(Clone)/_MessageInboxButton");
            Assert.True(game.RunUntil(() => MessageInboxUI.IsUIWindowOpen()), game.Log);
        }
    }

    [Fact]
    public void TheFriendSelectorAsksPlayingFriendsAndInvitesTheOthers() {
        using (var game = Map(true, "001")) {
            game.Do("click MapUI_portrait(Clone)/_InviteFriendsButton");
            // Inviting waits until the selector has preselected at least one friend.
            Assert.True(game.RunUntil(() => MultiFriendSelector.IsUIWindowOpen() && MultiFriendSelector.Instance._FriendList.TotalSelectedFriends > 0), game.Log);
            game.Do("click MultiFriendSelector/_InviteButton");
            // The log line names the recipient and the payload type; 5 seconds is the limit.
            Assert.True(game.RunUntil(() => game.Log.Contains("to " + FriendTwo + " data {\"type\":\"GIFT_CURRENCY\"}"), 5), game.Log); // the invite reaches the friend who does not play
            game.Do("click MultiFriendSelector/_LockInFriends"); // the selected playing friend is asked for jelly beans
            Assert.True(game.RunUntil(() => game.Log.Contains("to " + FriendOne + " data {\"type\":\"REQUEST_CURRENCY\"}"), 5), game.Log);
        }
    }

    [Fact]
    public void DraggingTheMapMovesItsCamera() {
        using (var game = Map(false, "001")) {
            Transform camera = MapCamera.Instance.transform;
            Vector3 before = camera.position;
            // Touch 0 goes down at (360, 900) and moves to (360, 300), 600 pixels up the screen;
            // the extra frame after the move lets the camera follow.
            PlayerHost.TouchDown(0, 360, 900); game.Frame();
            PlayerHost.TouchMove(0, 360, 300); game.Frame(); game.Frame();
            // Read before the finger lifts, so any motion after release does not count.
            float held = camera.position.y;
            PlayerHost.TouchUp(0, 360, 300); game.Frame();
            Assert.True(held > before.y, held + " " + before.y); // the finger pulls the map down: the camera goes up the path
            // After two seconds the touch manager has to be handling touches again, so the drag
            // left no lock on input.
            game.RunUntil(() => false, 2);
            Assert.True(GameTouchManager.Instance.IsHandlingTouches);
        }
    }

    [Fact]
    public void ThreeTapsOnTheEasterEggSendItsSpellAndChangeItsLook() {
        using (var game = Map(false, "001")) {
            // Both children are fetched before any tap so the later checks read the same two
            // objects.
            GameObject original = PlayerHost.FindObject("HoodooVoodoo/_originalTarget"), changed = PlayerHost.FindObject("HoodooVoodoo/_changedTarget");
            game.Do("click HoodooVoodoo");
            game.Do("click HoodooVoodoo");
            // Two taps and a two-second wait leave the look unchanged; only the third tap switches
            // it.
            game.RunUntil(() => false, 2);
            Assert.True(original.activeSelf && !changed.activeSelf);
            game.Do("click HoodooVoodoo");
            Assert.True(game.RunUntil(() => changed.activeSelf && !original.activeSelf, 5), game.Log);
        }
    }

    [Fact]
    public void FriendsTokenStandsOnTheirFurthestLevel() {
        using (var game = Map(true, "001")) {
            // Forces a new fetch of friend status so the friend's token gets placed.
            Match3.FriendStatusRefresh.ShouldRefresh = true;
            // A Func so each RunUntil poll queries the nodes anew; Single throws if 004 is missing
            // or found twice.
            Func<MapLevelNode> node = () => MapArea.Instance.GetComponentsInChildren<MapLevelNode>().Single(n => n._UniqueLevelName == "004");
            Assert.True(game.RunUntil(() => node().GetComponentsInChildren<PlayerMapToken>().Length > 0, 10), game.Log);
        }
    }

    [Fact]
    public void LevelPopupListsFriendsScores() {
        using (var game = Map(true, "001")) {
            game.Do("click Area1/001");
            Assert.True(game.RunUntil(() => MapLevelPortraitPopup.IsUIWindowOpen()), game.Log);
            // Strips all but digits from the score label, so a label such as "5,200" still
            // compares equal to "5200".
            Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<LeaderboardEntryUI>().Any(e => e._facebookId == FriendOne && new string(e._Score.text.Where(char.IsDigit).ToArray()) == "5200"), 10), game.Log);
        }
    }

    [Fact]
    public void ProfilePictureFillsTheTextureAndIsCachedOnDisk() {
        using (var game = ServerTests.Boot(new GameSession())) {
            ServerTests.Login(game);
            // A bare object carrying both the texture and the lookup component, outside any scene
            // UI.
            var go = new GameObject("picture");
            UITexture texture = go.AddComponent<UITexture>();
            FacebookUITextureLookup lookup = go.AddComponent<FacebookUITextureLookup>();
            // The picture's address as the login's sync records it (no Facebook CDN here: a local file).
            string picture = Path.Combine(game.DataPath, "me.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Stored as the player's picture URL; the lookup is expected to fetch it for this user
            // id.
            PlayerData.Instance.UpdateProfilePictureUrl("file://" + picture);
            bool loaded = false;
            // The callback sets loaded, which RunUntil polls for up to 10 seconds.
            lookup.SetData(PlayerData.Instance.FacebookUserId, () => loaded = true);
            Assert.True(game.RunUntil(() => loaded, 10), game.Log);
            Assert.Equal("me.jpg", texture.mainTexture.name);
            // The cache file is the user id plus ".jpg" under facebook_image_cache in the data
            // path.
            Assert.True(File.Exists(Path.Combine(game.DataPath, "facebook_image_cache", PlayerData.Instance.FacebookUserId + ".jpg")));
        }
    }

    [Fact]
    public void EveryAreaDoneShowsTheGameCompletedScreenOnce() {
        using (var game = ServerTests.Boot(new GameSession())) {
            // Both areas' levels and both end nodes at 3 stars, so every area counts as done.
            foreach (string level in new[] { "001", "002", "003", "004", "Gate1", "005", "006", "007", "008", "EndArea2" }) PlayerData.Instance.RegisterNewScore(new Stage(level, 1000, 3), true);
            SceneLoadingUtils.LoadIntoFirstScene(true);
            Assert.True(game.RunUntil(() => GameCompleted.IsUIWindowOpen()), game.Log);
            // Area2 is expected among the islands whose completed screen has been seen.
            Assert.Contains("Area2", MapProgressController.Instance.SeenGameCompleteIslands);
            GameCompleted.CloseUIWindow();
            Assert.True(game.RunUntil(() => !GameCompleted.IsUIWindowOpen()), game.Log);
            // Seen once: the world map's next visit shows it no more.
            SceneLoader.Instance.DownloadAndLoadScene("WorldMap_Portrait", true, delegate { });
            Assert.True(game.RunUntil(() => WorldMap.Instance != null && WorldMap.Instance.CanBeInteractedWith), game.Log);
            // Two extra seconds give the screen time to appear if it were going to.
            game.RunUntil(() => false, 2);
            Assert.False(GameCompleted.IsUIWindowOpen());
        }
    }
}
