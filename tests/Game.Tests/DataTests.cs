/*
 * Boots the game repeatedly to check what a run loads and what it leaves for the next run, and
 * tests the conversion, save and currency code directly. Boot clears singletons and tweak data,
 * builds a GameSession, runs an optional hook before Start and steps until MainMenu. End disposes
 * the session and clears the same state again, so each test leaves no static state behind.
 * Persistence tests keep the first session's DataPath and boot again on it, so the second run
 * reads what the first one wrote. The conversion and save tests need no boot and work only on
 * their own objects and temp files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonTypes;
using MiniJSON;
using Saving;
using UnityEngine;
using ModeType = LevelDescription.LevelModeType;
using Xunit;

/// <summary>Tweak data, localisation, saving and player data.</summary>
public class DataTests {
    /// <summary>
    /// Folder of the shipped config files, TypeMap.json and LoadingText.txt, that the tests read
    /// directly to compare with what the game loaded.
    /// </summary>
    static readonly string Config = Path.Combine(Application.streamingAssetsPath, "Config");

    // Each boot is a new run of the player: singletons and tweak data start afresh and are left clean.
    static GameSession Boot(string dataPath = null, Action beforeStart = null) {
        // Cleared before the session is built as well as in End, so the new run starts from empty
        // statics whatever ran before it.
        GameSession.ResetGameSingletons();
        TweakSystem.Clear();
        // Even with null the session has a DataPath, which the persistence tests read back;
        // passing an earlier session's path makes this run read that run's files.
        GameSession game = new GameSession(dataPath);
        // The hook runs after the session exists but before Start, so it can set device state or
        // write files that the boot will read, as the A/B and locale tests do.
        if (beforeStart != null) beforeStart();
        game.Start();
        // Passing game.Log as the message prints the session's log if the main menu is never
        // reached.
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
        return game;
    }

    static void End(GameSession game) {
        // Disposed first and then cleared, so the next Boot finds no singletons or tweak data from
        // this run.
        game.Dispose();
        GameSession.ResetGameSingletons();
        TweakSystem.Clear();
    }

    [Fact]
    public void BootLoadsTweakDataWithTheCachedAbOverridesAndLevelFilesGiveTheirValues() {
        // Captured inside the hook so the assertions can check where the cached file was written.
        string abFile = null;
        GameSession game = Boot(null, () => {
            // The A/B answer cached by an earlier run, for this build's version (Assets/Resources/VersionNumber).
            abFile = TweakSystem.Instance.ABDataFile("1.0.0");
            // The folder may not exist yet on a fresh data path, so it is created before the file
            // is written.
            Directory.CreateDirectory(Path.GetDirectoryName(abFile));
            // The cached experiment sets MaxLives to 7; a boot without it gives 5, as the server
            // test shows, so 7 below proves the override was applied.
            File.WriteAllText(abFile, "{\"stateKey\":\"s1\",\"experiments\":[{\"gameData\":{\"Settings\":{\"PlayerData\":{\"PlayerDataSettings\":{\"MaxLives\":7}}}}}]}");
        });
        // try/finally makes End run even when an assertion fails, so the next test still boots
        // clean.
        try {
            // The A/B file lies under the session's own data folder.
            Assert.StartsWith(game.DataPath, abFile);
            Assert.Contains("/version/android/1.0.0/supported", game.Log);
            // Each category in TypeMap.json must map to the same ordered list of type names in
            // TweakTypeMap, so the loaded map is checked entry by entry against the file.
            Dictionary<string, object> typeMap = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(Config, "TypeMap.json")));
            foreach (KeyValuePair<string, object> category in typeMap) {
                Assert.Equal(((List<object>)category.Value).Cast<string>(), TweakSystem.Instance.TweakTypeMap[category.Key]);
            }
            Assert.Equal("s1", TweakSystem.Instance.StateKey);
            Assert.Equal(7, PlayerData.Instance.MaxLives);
            // A new player starts with full lives, so NumberOfLives follows the overridden maximum
            // of 7.
            Assert.Equal(7, PlayerData.Instance.NumberOfLives);
            Assert.Equal(1500, PlayerData.Instance.Bank.SoftCurrency.Amount);

            // Level descriptions are built by name, and the fields of 003 are checked one by one
            // against the values its level file gives.
            LevelDescription dig = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("003");
            Assert.Equal("003", dig.UniqueLevelName);
            Assert.Equal(ModeType.Dig, dig.LevelMode);
            Assert.Equal(30f, dig.LimiterValue);
            Assert.Equal(8, dig.LevelSize.width);
            Assert.Equal(64, dig.GemData.Length);
            Assert.Equal(400, dig.GemData[40]);
            Assert.Equal(new[] { 2000, 5000, 8000 }, dig.ScoreStarBoundaries);
            Assert.Equal("Jeepers", dig.MoshlingReward);
            LevelDescription harvest = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("005");
            // Keyed by the int mask 17, the same shape the conversion test builds from a string
            // key.
            Assert.Equal(20, harvest.HarvestTargetsKeyedByMask[17]);
            LevelDescription home = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("006");
            // PathPositions entries are Vector2Int, of the kind the conversion test builds from
            // x/y dictionaries.
            Assert.Equal(new Vector2Int(1, 7), home.PathPositions[1]);
            // Gate1 is not a level: the same factory returns a GateDescriptionNode for it, so the
            // type to cast to depends on the name.
            GateDescriptionNode gate = (GateDescriptionNode)LevelDescriptionUtils.ConstructCorrectLevelDescription("Gate1");
            Assert.Equal(9, gate.StarsRequired);
        } finally {
            End(game);
        }
    }

    [Fact]
    public void TheServersAbDataReachesTheAbFileAtBootAndTheNextBootAppliesIt() {
        // A unique temp folder keeps this test's files apart from other tests and earlier runs; 12
        // hex characters of a GUID name it.
        string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        Directory.CreateDirectory(Path.Combine(dataPath, "server"));
        // The server's answer for this session is read from server/config.json under the data
        // path; its ABData carries stateKey s2 and MaxLives 7.
        File.WriteAllText(Path.Combine(dataPath, "server", "config.json"), "{\"ABData\":{\"stateKey\":\"s2\",\"experiments\":[{\"gameData\":{\"Settings\":{\"PlayerData\":{\"PlayerDataSettings\":{\"MaxLives\":7}}}}}]}}");
        GameSession game = Boot(dataPath);
        try {
            // The first boot still shows the default 5: the server's A/B data is only written to
            // the file during this run, not applied to it.
            Assert.Equal(5, PlayerData.Instance.MaxLives);
            // The file appears while the session runs, so the test steps the session until it
            // exists rather than checking once.
            Assert.True(game.RunUntil(() => File.Exists(TweakSystem.Instance.ABDataFile("1.0.0"))), game.Log);
        } finally {
            End(game);
        }
        // Same dataPath: the second run finds the file the first one wrote and applies it at boot,
        // giving StateKey s2 and MaxLives 7.
        game = Boot(dataPath);
        try {
            Assert.Equal("s2", TweakSystem.Instance.StateKey);
            Assert.Equal(7, PlayerData.Instance.MaxLives);
        } finally {
            End(game);
        }
    }

    // A device in English and one in a language without data: English tips and strings; prices in the device's format.
    [Theory]
    [InlineData("en_US", "$1.99", "€1,234.50")]
    [InlineData("de_DE", "1,99", "1.234,50")]
    public void BootShowsEnglishLoadingTipsAndStringsForTheDeviceLocale(string locale, string dollars, string euros) {
        // The locale is set in the hook, before Start, so the boot reads it when it chooses
        // strings.
        GameSession game = Boot(null, () => PlayerHost.DeviceLocale = locale);
        try {
            // The expected tip comes straight from the file's en list, second entry, which the key
            // LOADING_SCREEN_RANDOM_TEXT_01 must give.
            Dictionary<string, object> tips = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(Config, "LoadingText.txt")));
            Assert.Equal(((List<object>)tips["en"])[1], LocalisationController.Get("LOADING_SCREEN_RANDOM_TEXT_01"));
            // No string table for the device's locale: the language's, else English ("en"), is applied.
            Assert.Equal(locale, PlayerData.Instance.PlayerLocale);
            // The UID of the applied string table names the language actually used, en in both
            // cases.
            Assert.Equal("en", LocalisationController.Instance._TweakAutoRegister.UID);
            Assert.Equal("Hammer boost.", LocalisationController.Get("BOOST_DESCRIPTION_HAMMER"));
            // A missing key gives null, and the log records it with the key's name.
            Assert.Null(LocalisationController.Get("NO_SUCH_KEY"));
            Assert.Contains("no localisation value for key NO_SUCH_KEY", game.Log);

            // A label made outside any scene resolves its locaKey through the loaded table as soon
            // as the key is set.
            UILabel label = new GameObject("label").AddComponent<UILabel>();
            label.locaKey = "BOOST_DESCRIPTION_SHUFFLE";
            Assert.Equal("Shuffle boost.", label.text);
            label.locaKey = "BOOST_BUNDLE_QUANTITY_MULTIPLIER";
            // With the argument 3, BOOST_BUNDLE_QUANTITY_MULTIPLIER gives x3.
            label.FormatFromLocaKey(3);
            Assert.Equal("x3", label.text);
            // StartsWith rather than Equal pins only the leading format: en_US gives $1.99, while
            // de_DE writes 1,99 and 1.234,50 with comma decimals.
            Assert.StartsWith(dollars, CurrencyUtils.FormatCurrency(1.99, "USD"));
            Assert.StartsWith(euros, CurrencyUtils.FormatCurrency(1234.5, "EUR"));
        } finally {
            End(game);
        }
    }

    [Fact]
    public void BootGivesANewPlayerTheStartingBankFullLivesAndTheFirstLevel() {
        GameSession game = Boot();
        try {
            Assert.True(PlayerData.IsReady);
            // True only on a fresh data path; the persistence test sees it false on its second
            // boot.
            Assert.True(PlayerData.Instance.IsTheInitialRunAfterInstall);
            Assert.Equal(1500, PlayerData.Instance.Bank.SoftCurrency.Amount);
            Assert.Equal(10, PlayerData.Instance.Bank.HardCurrency.Amount);
            Assert.Equal(5, PlayerData.Instance.NumberOfLives);
            Assert.True(MapProgressController.IsReady);
            Assert.Equal(new List<string> { "Area1", "Area2" }, MapProgressController.Instance.AreaOrderData.AreaNames);
            Assert.Equal("001", PlayerData.Instance.LastUncompletedLevelAttempted);
            // LevelOrder links 001 to 002, and area end markers such as EndArea2 count as valid
            // level ids.
            Assert.Equal("002", LevelOrder.Instance.GetNextLevelID("001"));
            Assert.True(LevelOrder.Instance.IsValidLevelId("EndArea2"));
        } finally {
            End(game);
        }
    }

    [Fact]
    public void BoostsBoughtInOneRunAreThereInTheNext() {
        GameSession game = Boot();
        string dataPath = game.DataPath;
        try {
            // The test calls Load itself after boot and steps the session until IsReady before it
            // uses Instance.
            Match3.BoostManager.Load();
            Assert.True(game.RunUntil(() => Match3.BoostManager.IsReady, 5), game.Log);
            // No save call follows, so the 2 seen by the next run show that the award is stored by
            // the time this session ends.
            Match3.BoostManager.Instance.AwardBoost(Match3.BoostType.HAMMER, Match3.BoostManager.BoostSource.sales, 2);
        } finally {
            End(game);
        }
        game = Boot(dataPath);
        try {
            Match3.BoostManager.Load();
            Assert.True(game.RunUntil(() => Match3.BoostManager.IsReady, 5), game.Log);
            // The count is looked up by the boost's class, HammerBoost, while the award used the
            // enum value HAMMER.
            Assert.Equal(2, Match3.BoostManager.Instance.GetCountForBoost(typeof(Match3.HammerBoost)));
        } finally {
            End(game);
        }
    }

    [Fact]
    public void PlayerStateSavedInOneRunIsThereInTheNext() {
        GameSession game = Boot();
        string dataPath = game.DataPath;
        try {
            PlayerData player = PlayerData.Instance;
            // Subtract returns whether the spend was made; 1500 minus 400 leaves the 1100 the next
            // run sees.
            Assert.True(player.Bank.SoftCurrency.Subtract(400, "test", "t1"));
            player.Bank.HardCurrency.Add(5, "test");
            // One of the 5 starting lives is used, so the next run finds 4.
            player.ConsumeLife();
            // Score 1234 with 2 stars for 001, which the next run shows as the stored score, the
            // star total and the level completed.
            player.RegisterNewScore(new Stage("001", 1234, 2), false);
            MapProgressController.Instance.NewLastUncompletedLevelID("002");
            // Only 001 with BEFORE_LEVEL_INTRO is marked; the next run checks that 002 stays
            // unmarked.
            TutorialManager.Instance.SetTutorialComplete("001", TutorialData.TutorialDataTrigger.BEFORE_LEVEL_INTRO);
        } finally {
            End(game);
        }

        game = Boot(dataPath);
        try {
            PlayerData player = PlayerData.Instance;
            // The second boot on the same data is no longer the first run after install.
            Assert.False(player.IsTheInitialRunAfterInstall);
            Assert.Equal(1100, player.Bank.SoftCurrency.Amount);
            Assert.Equal(15, player.Bank.HardCurrency.Amount);
            Assert.Equal(4, player.NumberOfLives);
            Assert.Equal(1234, player.LevelScores["001"]);
            Assert.Equal(2, player.NumberOfStars);
            Assert.True(player.LevelCompleted("001"));
            Assert.Equal("002", player.LastUncompletedLevelAttempted);
            Assert.True(TutorialManager.Instance.HasTutorialBeenCompleted("001", TutorialData.TutorialDataTrigger.BEFORE_LEVEL_INTRO));
            Assert.False(TutorialManager.Instance.HasTutorialBeenCompleted("002", TutorialData.TutorialDataTrigger.BEFORE_LEVEL_INTRO));
        } finally {
            End(game);
        }
    }

    /// <summary>
    /// Target type for the conversion test: an int, a float, an enum and a nested width/height
    /// value, filled by field name.
    /// </summary>
    class Shapes {
        public int Whole;
        public float Fraction;
        public ModeType Mode;
        public Size2DInt Size;
    }

    [Fact]
    public void InspectorConversionTurnsEachTweakShapeIntoItsMemberType() {
        // Number shapes are narrowed to the member's type: 3L to int, 2.5 to float and an int 30
        // to 30f.
        Assert.Equal(3, InspectorConversion.Convert(3L, typeof(int)));
        Assert.Equal(2.5f, InspectorConversion.Convert(2.5, typeof(float)));
        Assert.Equal(30f, InspectorConversion.Convert(30, typeof(float)));
        Assert.Equal(true, InspectorConversion.Convert(true, typeof(bool)));
        // A non-string value becomes its text for a string target.
        Assert.Equal("12", InspectorConversion.Convert(12, typeof(string)));
        // An enum accepts either its member name or its integer value.
        Assert.Equal(ModeType.Dig, InspectorConversion.Convert("Dig", typeof(ModeType)));
        Assert.Equal(ModeType.Dig, InspectorConversion.Convert((int)ModeType.Dig, typeof(ModeType)));
        // A nullable target takes the underlying type's value, and null stays null for a reference
        // type such as an array.
        Assert.Equal(7, InspectorConversion.Convert(7, typeof(int?)));
        Assert.Null(InspectorConversion.Convert(null, typeof(int[])));

        // List elements are converted one by one, so a mix of int and long still gives int[] {1,
        // 2}.
        Assert.Equal(new[] { 1, 2 }, InspectorConversion.Convert(new List<object> { 1, 2L }, typeof(int[])));
        Assert.Equal(new List<string> { "a" }, InspectorConversion.Convert(new List<object> { "a" }, typeof(List<string>)));
        // Conversion recurses through nested lists; an empty inner list gives an empty List<int>.
        List<List<int>> nested = (List<List<int>>)InspectorConversion.Convert(new List<object> { new List<object> { 17 }, new List<object>() }, typeof(List<List<int>>));
        Assert.Equal(17, nested[0][0]);
        Assert.Empty(nested[1]);

        // Vectors are built from dictionaries with x and y keys, whose values may be int or long.
        Dictionary<string, object> xy = new Dictionary<string, object> { { "x", 1 }, { "y", 7L } };
        Assert.Equal(new Vector2Int(1, 7), InspectorConversion.Convert(xy, typeof(Vector2Int)));
        List<Vector2Int[]> portals = (List<Vector2Int[]>)InspectorConversion.Convert(new List<object> { new List<object> { xy, xy } }, typeof(List<Vector2Int[]>));
        Assert.Equal(new Vector2Int(1, 7), portals[0][1]);
        // Dictionary keys come as strings and are parsed to the key type: "17" to the int 17,
        // "Clear" to the enum value.
        Dictionary<int, int> byMask = (Dictionary<int, int>)InspectorConversion.Convert(new Dictionary<string, object> { { "17", 20L } }, typeof(Dictionary<int, int>));
        Assert.Equal(20, byMask[17]);
        Dictionary<ModeType, string> byMode = (Dictionary<ModeType, string>)InspectorConversion.Convert(new Dictionary<string, object> { { "Clear", "c" } }, typeof(Dictionary<ModeType, string>));
        Assert.Equal("c", byMode[ModeType.Clear]);

        // Class targets are filled field by field by name; Whole takes 4.0 as 4, and the Unknown
        // key, which matches no field, is skipped without an error.
        Shapes shapes = (Shapes)InspectorConversion.Convert(new Dictionary<string, object> {
            { "Whole", 4.0 }, { "Fraction", 1 }, { "Mode", "Home" }, { "Size", new Dictionary<string, object> { { "width", 8 }, { "height", 9 } } }, { "Unknown", 1 } }, typeof(Shapes));
        Assert.Equal(4, shapes.Whole);
        Assert.Equal(1f, shapes.Fraction);
        Assert.Equal(ModeType.Home, shapes.Mode);
        Assert.Equal(9, shapes.Size.height);

        // A shape mismatch throws InvalidCastException, as a number for an array or a string for a
        // vector does; an unknown enum name throws ArgumentException.
        Assert.Throws<InvalidCastException>(() => InspectorConversion.Convert(5, typeof(int[])));
        Assert.Throws<InvalidCastException>(() => InspectorConversion.Convert("x", typeof(Vector2Int)));
        Assert.Throws<ArgumentException>(() => InspectorConversion.Convert("NoSuchMode", typeof(ModeType)));
    }

    [Fact]
    public void SaveRoundTripsThroughTheScrambleAndRefusesAnotherVersion() {
        // A fresh temp folder holds a file with the save's standard name; the folder is deleted at
        // the end of the test.
        string path = Path.Combine(Path.GetTempPath(), "save-test-" + Guid.NewGuid().ToString("N"), DeviceSave.FILE_NAME);
        DateTime when = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        DeviceSave save = new DeviceSave(path);
        // With no file yet, Load leaves the slots empty; the blobs registered after it are still
        // written by Commit.
        save.Load(null);
        save.RegisterBlobAllPlatforms("Int", new IntSaveable(0)).Value = 42;
        save.RegisterBlobAllPlatforms("Text", new StringSaveable("")).Value = "héllo \"world\"\n";
        save.RegisterBlobAllPlatforms("When", new DateTimeSaveable(DateTime.MinValue)).Value = when;
        save.RegisterBlobAllPlatforms("List", new ListSaveable<int>(new List<int>())).Value.AddRange(new[] { 3, 1 });
        save.RegisterBlobOnlyMobile("Set", new HashSetSaveable<string>(new HashSet<string>())).Value.Add("a");
        // Registration returns the slot, so values set through the returned Value are what Commit
        // writes.
        save.RegisterBlobAllPlatforms("Scores", new PlayerData.DictionarySaveable<int>()).Value["001"] = 7;
        save.Commit();

        string stored = File.ReadAllText(path);
        // Slot names do not appear in the stored text, so what is written is not plain JSON.
        Assert.DoesNotContain("Int", stored);
        string plain = new SimpleScrambler(DeviceSave.MODULUS_VALUE).Unscramble(stored);
        // Unscrambled, the text is a version line "1" followed by a JSON object, and scrambling it
        // again gives the stored text exactly, so the scramble is deterministic.
        Assert.StartsWith("1" + Environment.NewLine + "{", plain);
        Assert.Equal(stored, new SimpleScrambler(DeviceSave.MODULUS_VALUE).Scramble(plain));

        // A new run: the slots come back with the stored values, a slot not registered in this run is kept.
        DeviceSave next = new DeviceSave(path);
        // Registered before Load: the stored value is filled into this object, so the reference
        // taken here sees 42.
        IntSaveable number = next.RegisterBlobAllPlatforms("Int", new IntSaveable(0));
        next.Load(null);
        Assert.Equal(42, number.Value);
        // Registered after Load: registration returns the stored value, with the accented letter,
        // quotes and newline intact.
        Assert.Equal("héllo \"world\"\n", next.RegisterBlobAllPlatforms("Text", new StringSaveable("")).Value);
        Assert.Equal(when, next.RegisterBlobAllPlatforms("When", new DateTimeSaveable(DateTime.MinValue)).Value);
        Assert.Equal(new List<int> { 3, 1 }, next.RegisterBlobAllPlatforms("List", new ListSaveable<int>(new List<int>())).Value);
        Assert.Equal(7, next.RegisterBlobAllPlatforms("Scores", new PlayerData.DictionarySaveable<int>()).Value["001"]);
        next.Commit();
        DeviceSave third = new DeviceSave(path);
        third.Load(null);
        Assert.Contains("a", third.RegisterBlobAllPlatforms("Set", new HashSetSaveable<string>(new HashSet<string>())).Value);

        // A save of another version is refused: the slots keep their defaults.
        File.WriteAllText(path, new SimpleScrambler(DeviceSave.MODULUS_VALUE).Scramble("2\n{\"Int\":5}"));
        DeviceSave other = new DeviceSave(path);
        // The default of -1 makes it visible that the Int of 5 in the version-2 save was not
        // loaded.
        IntSaveable refused = other.RegisterBlobAllPlatforms("Int", new IntSaveable(-1));
        other.Load(null);
        Assert.Equal(-1, refused.Value);
        // ReadSaveText throws for a version other than 1 and for a body that is not a JSON object,
        // here an array.
        Assert.Throws<InvalidOperationException>(() => DeviceSave.ReadSaveText("2\n{}"));
        Assert.Throws<InvalidOperationException>(() => DeviceSave.ReadSaveText("1\n[]"));
        Directory.Delete(Path.GetDirectoryName(path), true);
    }

    [Fact]
    public void BankRefusesASpendItCannotCover() {
        GameSession game = Boot();
        try {
            Currency soft = PlayerData.Instance.Bank.SoftCurrency;
            List<int> changes = new List<int>();
            // Records each new amount, so the list stays empty while spends are refused.
            soft.CurrencyChanged += (amount, from) => changes.Add(amount);

            // 1501 is more than the 1500 balance and a negative amount is refused too; neither
            // changes Amount or raises the event.
            Assert.False(soft.Subtract(1501, "test", "t1"));
            Assert.False(soft.Subtract(-5, "test", "t2"));
            Assert.Equal(1500, soft.Amount);
            Assert.Empty(changes);

            // A tutorial's award counts, is spent first, and is saved only once committed.
            soft.Add(100, Currency.TEMPORARY_BONUS_REASON);
            // Add raised the event with 1600, the temporary 100 on top of 1500; spending 1550 from
            // that leaves 50, the second recorded change.
            Assert.True(soft.Subtract(1550, "test", "t3"));
            Assert.Equal(50, soft.Amount);
            Assert.Equal(new List<int> { 1600, 50 }, changes);
            // At 50, spending 51 is refused and the balance stays where it was.
            Assert.False(soft.Subtract(51, "test", "t4"));
            Assert.Equal(50, soft.Amount);
        } finally {
            End(game);
        }
    }
}
