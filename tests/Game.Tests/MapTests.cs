/*
 * Drives the area map, its gate, the settings window, the collection treehouse and the world map
 * through a booted GameSession, checking progress state, window flow and scene changes one xUnit
 * fact at a time. This Map takes (level, stars) pairs and registers each with 1000 points per
 * star, so ("002", 2) stores 2000 points, then loads the first scene as Play does and waits until
 * the map takes taps with its top bar open. Node, StarsShown and Gate read the loaded area's level
 * nodes and end-of-area node, so they only work while an area scene is up. The two world-map facts
 * boot on their own, since a completed Area1 sends Play to the world map.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapTests {
    // Boots to the main menu, records saved progress (level -> stars), then goes to the map the way Play does.
    static GameSession Map(params (string level, int stars)[] progress) {
        var game = new GameSession();
        game.Start();
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
        // Progress is written once the main menu is up, the state Play starts from.
        foreach (var p in progress) PlayerData.Instance.RegisterNewScore(new Stage(p.level, 1000 * p.stars, p.stars), true);
        SceneLoadingUtils.LoadIntoFirstScene(true);
        Assert.True(game.RunUntil(() => MapArea.Instance != null && MapArea.Instance.CanBeInteractedWith && TopBarWindow.IsUIWindowOpen()), game.Log);
        // Runs the full 2.5 seconds so the token's walk and any popup it opens can finish.
        game.RunUntil(() => false, 2.5f);
        return game;
    }

    /// <summary>
    /// Single throws when no node or several carry the id, so a wrong id fails at once.
    /// </summary>
    static MapLevelNode Node(string id) { return MapArea.Instance.GetComponentsInChildren<MapLevelNode>().Single(n => n._UniqueLevelName == id); }
    /// <summary>
    /// Counts the active star objects, e.g. 3 for 001 saved at 3 stars.
    /// </summary>
    static int StarsShown(string id) { return Node(id)._Stars.Count(s => s.activeSelf); }
    /// <summary>
    /// Takes the first EndOfAreaNode under the area.
    /// </summary>
    static EndOfAreaNode Gate() { return MapArea.Instance.GetComponentInChildren<EndOfAreaNode>(); }

    [Fact]
    public void AreaMapUnlocksTheNextLevelAndShowsStarsOfSavedProgress() {
        // 001 is saved at 3 stars and 002 at 2.
        using (var game = Map(("001", 3), ("002", 2))) {
            Assert.Equal("Area1", Application.loadedLevelName);
            Assert.Equal(MapLevelNode.State.Completed, Node("001").CurrentState);
            Assert.Equal(3, StarsShown("001"));
            Assert.Equal(2, StarsShown("002"));
            // 003 follows a completed level: unlocked (and marked seen) on this visit, the token walks to it.
            Assert.Equal(MapLevelNode.State.AvailableSeen, Node("003").CurrentState);
            Assert.Equal(0, StarsShown("003"));
            Assert.Contains("003", MapProgressController.Instance.SeenUnlockedNodes);
            Assert.Equal("003", PlayerData.Instance.LastUncompletedLevelAttempted);
            // 004 is two past the last completed level, so it stays locked.
            Assert.Equal(MapLevelNode.State.Unavailable, Node("004").CurrentState);
            // With 3 + 2 = 5 stars the gate is still locked.
            Assert.Equal(EndOfAreaNode.State.Locked, Gate().CurrentState);
            // The HUD label sums the saved stars: 3 + 2 = 5.
            Assert.Equal("5", UnityEngine.Object.FindObjectOfType<MapUIRoot>().MapUI._AreaMapStarsCurrentCountLabel.text);
        }
    }

    [Fact]
    public void LevelNodeOpensItsPopupAndPlayLoadsTheGame() {
        // Only 001 is done, so 002 is the level just unlocked.
        using (var game = Map(("001", 1))) {
            // The token walks to the level just unlocked and its popup opens.
            Assert.True(game.RunUntil(() => MapLevelPortraitPopup.IsUIWindowOpen()), game.Log);
            Assert.Equal("002", MapLevelPortraitPopup.Instance.CurrentLevel);
            Assert.Equal("Clear", MapLevelPortraitPopup.Instance._GameModeLabel.text);
            // A tap on locked 004 leaves the open popup on 002.
            game.Do("click Area1/004");
            Assert.Equal("002", MapLevelPortraitPopup.Instance.CurrentLevel);
            // A tap on completed 001 switches the open popup to it.
            game.Do("click Area1/001");
            Assert.Equal("001", MapLevelPortraitPopup.Instance.CurrentLevel);
            game.Do("click MapLevelPortraitPopup/_PlayButton");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Game"), game.Log);
            // The scene-change data handed to Game carries the level picked in the popup.
            Assert.Equal("001", ((MenuToGameExchangeData)SceneLoader.Instance.LastLoadedSceneChangeData).LevelDescription.UniqueLevelName);
        }
    }

    [Fact]
    public void GateOpensByStars() {
        // 3 + 3 + 2 + 1 = 9 stars.
        using (var game = Map(("001", 3), ("002", 3), ("003", 2), ("004", 1))) {
            // The token walks to the gate and its window opens: 9 stars reach the gate's 9.
            Assert.True(game.RunUntil(() => GateUI.IsUIWindowOpen()), game.Log);
            Assert.Equal(EndOfAreaNode.State.InProgressSeen, Gate().CurrentState);
            Assert.True(GateUI.Instance._UnlockedRoot.activeSelf);
            game.Do("click GateUI/_UnlockButton");
            // The click records Gate1, marks Area1 done and moves the next attempt to 005 and the
            // current area to Area2, all checked before another frame runs.
            Assert.True(PlayerData.Instance.LevelCompleted("Gate1"));
            Assert.True(MapProgressController.Instance.AreaIsCompleted("Area1"));
            Assert.Equal("005", PlayerData.Instance.LastUncompletedLevelAttempted);
            Assert.Equal("Area2", MapProgressController.Instance.CurrentMapArea);
            // The gate plays its unlock, then the world map loads for the trip to the next island.
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "WorldMap_Portrait" && WorldMap.Instance != null, 30), game.Log);
        }
    }

    [Fact]
    public void GateWindowOpenedAgainUnlocksOnce() {
        using (var game = Map(("001", 3), ("002", 3), ("003", 2), ("004", 1))) {
            Assert.True(game.RunUntil(() => GateUI.IsUIWindowOpen()), game.Log);
            // The first window is closed so that tapping the gate node opens it a second time.
            GateUI.CloseUIWindow();
            game.RunUntil(() => !GateUI.IsUIWindowOpen());
            game.Do("click Area1/Gate1");
            Assert.True(game.RunUntil(() => GateUI.IsUIWindowOpen()), game.Log);
            game.Do("click GateUI/_UnlockButton");
            // One click after reopening must log exactly one gate_unlocked line, so the reopened
            // window fires the unlock a single time.
            Assert.Single(game.Log.Split('\n'), l => l.Contains("design gate_unlocked"));
        }
    }

    [Fact]
    public void GateBelowItsStarsOpensOnlyForDiamonds() {
        // 2 stars on each of four levels gives 8, one short of the gate's 9.
        using (var game = Map(("001", 2), ("002", 2), ("003", 2), ("004", 2))) {
            Assert.True(game.RunUntil(() => GateUI.IsUIWindowOpen()), game.Log);
            Assert.True(GateUI.Instance._LockedRoot.activeSelf);
            Assert.False(GateUI.Instance._UnlockedRoot.activeSelf);
            game.Do("click GateUI/_PurchaseUnlockButton");
            // 10 diamonds do not cover the 30 the gate costs: the diamond shop opens instead.
            Assert.True(game.RunUntil(() => BuyHardCurrencyUI.IsUIWindowOpen()), game.Log);
            // The failed purchase leaves the starting 10 diamonds untouched.
            Assert.Equal(10, PlayerData.Instance.Bank.HardCurrency.Amount);
            Assert.False(PlayerData.Instance.LevelCompleted("Gate1"));
            BuyHardCurrencyUI.CloseUIWindow();
            game.RunUntil(() => !BuyHardCurrencyUI.IsUIWindowOpen());
            GateUI.CloseUIWindow();
            game.RunUntil(() => !GateUI.IsUIWindowOpen());
            // 10 + 25 = 35 diamonds, enough for the 30 the gate costs.
            PlayerData.Instance.Bank.HardCurrency.Add(25, "test", "t1");
            game.Do("click Area1/Gate1");
            Assert.True(game.RunUntil(() => GateUI.IsUIWindowOpen()), game.Log);
            game.Do("click GateUI/_PurchaseUnlockButton");
            Assert.True(game.RunUntil(() => PlayerData.Instance.LevelCompleted("Gate1")), game.Log);
            // 35 - 30 = 5 left after the purchase.
            Assert.Equal(5, PlayerData.Instance.Bank.HardCurrency.Amount);
            Assert.True(MapProgressController.Instance.AreaIsCompleted("Area1"));
        }
    }

    [Fact]
    public void MapSettingsChangeTheVolumeSignOutAndInAgain() {
        using (var game = Map(("001", 1))) {
            // Logs in through the manager directly instead of the HUD button.
            LoginManager.Instance.PerformFacebookLogin();
            // Both the game's login state and the SDK's must report logged in.
            Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn && FB.IsLoggedIn), game.Log);
            game.Do("click MapUI_portrait(Clone)/_SettingsButton");
            Assert.True(game.RunUntil(() => SettingsUI.IsUIWindowOpen()), game.Log);
            // A drag along each slider's collider, seen through the window camera, sets it from where the finger is.
            Func<UISlider, float, Vector3> at = (s, f) => { Bounds b = s.GetComponent<BoxCollider>().bounds; return WindowStackController.Instance._FocusedCamera.WorldToScreenPoint(new Vector3(Mathf.Lerp(b.min.x, b.max.x, f), b.center.y, b.center.z)); };
            foreach (var (slider, to) in new[] { (SettingsUI.Instance._MusicSlider, 0.25f), (SettingsUI.Instance._FXSlider, 0.6f) }) {
                // Each drag starts at 0.9 across and ends at the target fraction.
                Vector3 a = at(slider, 0.9f), b = at(slider, to);
                // Invariant formatting keeps a dot as the decimal separator, so the drag command
                // reads the same in any locale.
                game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
            }
            // The volumes match the slider fractions to three decimal places.
            Assert.Equal(0.25f, SoundManager.Instance.GetMusicVolume(), 3);
            Assert.Equal(0.6f, SoundManager.Instance.GetSoundVolume(), 3);
            // The same button serves for logging out now and for logging in below.
            game.Do("click SettingsUI/_LogOutButton");
            Assert.True(game.RunUntil(() => !LoginManager.Instance.IsLoggedIn && !FB.IsLoggedIn), game.Log);
            // The same button logs in again: the window closes, then the Facebook login follows.
            game.Do("click SettingsUI/_LogOutButton");
            Assert.True(game.RunUntil(() => !SettingsUI.IsUIWindowOpen() && LoginManager.Instance.IsLoggedIn && FB.IsLoggedIn), game.Log);
            // The volumes outlive the logout and login in PlayerPrefs; the -1 default makes a
            // missing key fail the check.
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("SoundManager_Music_Volume", -1f), 3);
            Assert.Equal(0.6f, PlayerPrefs.GetFloat("SoundManager_SFX_Volume", -1f), 3);
        }
    }

    [Fact]
    public void ContactUsWorksAgainAfterTheSettingsWindowClosedRightAfterIt() {
        // No saved progress is needed for the settings window.
        using (var game = Map()) {
            // Two rounds of the same steps, so the second round shows whether the first left the
            // web view blocked.
            for (int opened = 1; opened <= 2; opened++) {
                game.Do("click MapUI_portrait(Clone)/_SettingsButton");
                Assert.True(game.RunUntil(() => SettingsUI.IsUIWindowOpen()), game.Log);
                game.Do("click SettingsUI/_ContactUsButton");
                // Close is pressed straight after Contact Us, with no frame run in between.
                game.Do("click SettingsUI/_CloseButton");
                Assert.True(game.RunUntil(() => !SettingsUI.IsUIWindowOpen()), game.Log);
                // Waits 1.5 seconds for the web view call to reach the log.
                game.RunUntil(() => false, 1.5f);
                // Splitting on "showWebView" yields one more piece than occurrences, so the count
                // must equal the round: 1, then 2.
                Assert.Equal(opened, game.Log.Split("showWebView").Length - 1);
            }
        }
    }

    [Fact]
    public void TreehouseShowsTheCollectionAndAMoshlingsDetails() {
        // Level 003 rescues Jeepers.
        using (var game = Map(("001", 1), ("002", 1), ("003", 1))) {
            // Opening the collection hides the map rather than loading a scene.
            game.Do("click MapUI_portrait(Clone)/_MoshlingCollectionButton");
            // The map fades out and hands over to the treehouse.
            Assert.True(game.RunUntil(() => !MapCommonElements.Instance.gameObject.activeSelf), game.Log);
            Assert.True(MoshlingCollectionRoot.Instance._MoshlingTreehouseUI.gameObject.activeInHierarchy);
            // Area1's collection set holds Jeepers.
            Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UILabel>().Any(l => l.name == "_MoshlingNameLabel" && l.text == "Jeepers")), game.Log);
            // Taps the collection entry to open its inspector.
            game.Do("click _MoshlingPrefab_portrait(Clone)");
            Assert.True(game.RunUntil(() => MoshlingInspectorUI.IsUIWindowOpen()), game.Log);
            Assert.Equal("Jeepers", MoshlingInspectorUI.Instance._NameLabel.text);
            MoshlingInspectorUI.CloseUIWindow();
            game.RunUntil(() => !MoshlingInspectorUI.IsUIWindowOpen());
            // Closing the treehouse brings the map back.
            game.Do("click _MoshlingTreehouseUI/_CloseButton_Portrait");
            Assert.True(game.RunUntil(() => MapCommonElements.Instance.gameObject.activeSelf), game.Log);
        }
    }

    [Fact]
    public void TreehouseUpAndDownMoveBetweenTheAreasTwoCollectionSets() {
        // Level 002 rescues Pip of set 2, level 003 Jeepers of set 1.
        using (var game = Map(("001", 1), ("002", 1), ("003", 1))) {
            // Taken before the collection button is tapped, as the root already holds it.
            MoshlingTreehouseUI treehouse = MoshlingCollectionRoot.Instance._MoshlingTreehouseUI;
            // Reads the first name label of the set on show; the null-conditional operators return
            // null while no set is shown, so the polls keep waiting.
            Func<string> shown = () => treehouse.GetCurrentMoshlingCollectionSet()?.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "_MoshlingNameLabel")?.text;
            game.Do("click MapUI_portrait(Clone)/_MoshlingCollectionButton");
            // It opens on set 1 with Jeepers, offering Up but not Down.
            Assert.True(game.RunUntil(() => shown() == "Jeepers" && treehouse._UpButton_Portrait.activeInHierarchy), game.Log);
            Assert.False(treehouse._DownButton_Portrait.activeInHierarchy);
            game.Do("click _MoshlingTreehouseUI/_UpButton_Portrait");
            // Up moves to set 2 with Pip, where only Down is offered.
            Assert.True(game.RunUntil(() => shown() == "Pip" && treehouse._DownButton_Portrait.activeInHierarchy), game.Log);
            Assert.False(treehouse._UpButton_Portrait.activeInHierarchy);
            // Down returns to set 1.
            game.Do("click _MoshlingTreehouseUI/_DownButton_Portrait");
            Assert.True(game.RunUntil(() => shown() == "Jeepers"), game.Log);
        }
    }

    [Fact]
    public void WorldMapOpensTheNextIslandOnceTheFirstAreaIsDone() {
        using (var game = new GameSession()) {
            game.Start();
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
            // Four levels plus Gate1 at 3 stars each complete Area1.
            foreach (string level in new[] { "001", "002", "003", "004", "Gate1" }) PlayerData.Instance.RegisterNewScore(new Stage(level, 1000, 3), true);
            // Area1 is done: Play goes to the world map instead of the area.
            SceneLoadingUtils.LoadIntoFirstScene(true);
            Assert.True(game.RunUntil(() => WorldMap.Instance != null && WorldMap.Instance.CanBeInteractedWith), game.Log);
            Assert.Equal("WorldMap_Portrait", Application.loadedLevelName);
            // An island per area: Area1 done with all its stars, the player's token on Area2, the one to play.
            Assert.StartsWith("12", PlayerHost.FindObject("WorldMap/Area1/_areaDataParent/_starsLabel").GetComponent<UILabel>().text);
            // The player's token sits in slot 0 of Area2's token cluster.
            Assert.NotNull(PlayerHost.FindObject("WorldMap/Area2/MapTokenCluster/Slot0/MainPlayerMapToken"));
            // On Android no island waits for a bundle download (C3): none offers one, a tap opens it.
            Assert.False(PlayerHost.FindObject("WorldMap/Area2/_downloadAreaButton").activeSelf);
            game.Do("click WorldMap/Area2");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Area2" && MapArea.Instance != null), game.Log);
        }
    }
    [Fact]
    public void ACompletedAreaSailsThePlayersTokenToTheUnlockedIsland() {
        using (var game = new GameSession()) {
            game.Start();
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
            foreach (string level in new[] { "001", "002", "003", "004", "Gate1" }) PlayerData.Instance.RegisterNewScore(new Stage(level, 1000, 3), true);
            // The gate's end sequence: the area is completed, then the world map loads.
            MapProgressController.Instance.AreaCompleted("Area1");
            Assert.Equal("Area2", MapProgressController.Instance.IslandToUnlock);
            // The completion callback is not needed here, so it is empty.
            SceneLoader.Instance.DownloadAndLoadScene("WorldMap_Portrait", true, () => { });
            Assert.True(game.RunUntil(() => WorldMap.Instance != null && UnityEngine.Object.FindObjectOfType<WorldMapBoat>() != null), game.Log);
            Assert.False(WorldMap.Instance.CanBeInteractedWith); // taps wait for the boat trip
            // The world map takes IslandToUnlock on load and clears it.
            Assert.Null(MapProgressController.Instance.IslandToUnlock);
            // Taps come back once the boat trip ends, within 20 seconds.
            Assert.True(game.RunUntil(() => WorldMap.Instance.CanBeInteractedWith, 20), game.Log);
            Assert.NotNull(PlayerHost.FindObject("WorldMap/Area2/MapTokenCluster/Slot0/MainPlayerMapToken"));
        }
    }

    [Fact]
    public void BackKeyOnTheAreaMapClosesTheLevelPopupItOpensOnArrivalAndOffersToQuit() {
        // With no progress the furthest level is 001.
        using (var game = Map()) {
            // From the menu the map opens its furthest level's popup (D1).
            Assert.True(MapLevelPortraitPopup.IsUIWindowOpen() && MapLevelPortraitPopup.Instance.CurrentLevel == "001", game.Log);
            // A single Escape, with no frame run after it, both closes the popup and opens the
            // leave popup with its exit root.
            game.Do("key Escape");
            Assert.True(!MapLevelPortraitPopup.IsUIWindowOpen() && LeaveGamePopUp.IsUIWindowOpen() && LeaveGamePopUp.Instance._exitGameRoot.activeSelf, game.Log);
        }
    }
}
