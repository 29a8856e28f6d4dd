/*
 * Tracks which tutorials the player has finished and which boosts are unlocked, keeping both in
 * save slots. RegisterSaveSlots creates those slots and must run before any instance member
 * touches them. LoadTutorials migrates old completion keys, builds the tutorial list from the
 * tweak system's "Tutorials" names, and then replays game progress so tutorials for levels that
 * already have a score count as done. GetUnseenTutorial picks the tutorial to show for a level and
 * trigger. SetTutorialComplete records completion under a key made of the level id and the trigger
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
 
public class TutorialManager : DependableSingleton<TutorialManager>, Saving.IRegistersSaveSlots
{
    private const string OLD_KEY_DELIM = "___";
    private const string NEW_KEY_DELIM = "_";
    public const string MOSHLING_COLLECTION_TUTORIAL_ID = "MOSHLING_COLLECTION";
    public const string MOSHLING_COLLECTION_TUTORIAL_LEVEL = "001";
    public const string WORLD_MAP_TUTORIAL_ID = "WORLD_MAP";
    public const string REQUEST_PUBLISH_PERMISSIONS_ID = "REQUEST_PUBLISH_PERMISSIONS";
 
    public List<TutorialData> Tutorials { get; private set; }
 
    public Action<BoostType> BoostTypeIsUnlocked = new Action<BoostType>(a => {});
 
    /// <summary>
    /// Static slots shared by all instances; they stay null until RegisterSaveSlots assigns them.
    /// </summary>
    private static Saving.HashSetSaveable<string> _tutorialsCompleted;
    private static Saving.ListSaveable<string> _boostTypesUnlocked;
    private static List<string> _boostTypeStrings;
    private static Saving.BoolSaveable _skipAllTutorial;
 
    public List<string> BoostTypesUnlocked { get { return _boostTypesUnlocked.Value; } }
 
    public bool SkipAllTutorial
    {
        get { return _skipAllTutorial.Value; }
        set
        {
            _skipAllTutorial.Value = value;
            SaveManager.Instance.Commit();
        }
    }
 
    /// <summary>
    /// Returns early once any tutorials are loaded; an empty list lets a later call rebuild it.
    /// </summary>
    public void LoadTutorials()
    {     
        if(Tutorials != null && Tutorials.Count > 0)
        {
            return;
        }
        // Old keys are rewritten before the progress replay below adds keys in the new format.
        if (ContainsOldKey())
        {
            ConvertOldKeys();
        }
 
        Tutorials = new List<TutorialData>();
 
        List<string> tutorialNames = TweakSystem.Instance.TweakTypeMap["Tutorials"];
        foreach(var tutorialName in tutorialNames)
        {
            Tutorials.Add(new TutorialData(tutorialName));
        }
 
        if(TutorialManager.Instance != null)
        {
            TutorialManager.Instance.GameProgressOccurred();
        }
    }
  
    protected override void Awake()
    {
        if (_boostTypeStrings == null)
        {
            // Holds names for the first 11 BoostType values; IsBoostUnlocked indexes this list by
            // the enum's integer value.
            _boostTypeStrings = new List<string>(11);
            for (int i = 0; i < 11; i++)
            {
                _boostTypeStrings.Add(((BoostType)i).ToString());
            }
        }
        base.Awake();
        Ready();
    }
 
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
 
    /// <summary>
    /// Returns null when tutorials are not loaded, when all tutorials are skipped, when the level
    /// is already completed, or when this level and trigger were recorded as done. Otherwise it
    /// needs exactly one matching tutorial with at least one stage. Several matches are logged as
    /// an error and also yield null.
    /// </summary>
    public TutorialData GetUnseenTutorial(string levelId, TutorialData.TutorialDataTrigger trigger)
    {
        if (Tutorials == null || SkipAllTutorial || PlayerData.Instance.LevelCompleted(levelId))
        {
            return null;
        }
 
        if (HasTutorialBeenCompleted(levelId, trigger))
        {
            return null;
        }
        // The query is lazy, so each Count() and First() call runs it again over Tutorials.
        var tutorialData = from tutorialDataItem in Tutorials
                            where tutorialDataItem.Level == levelId
                            && tutorialDataItem.DataTrigger == trigger
                            select tutorialDataItem;
 
        if(tutorialData != null)
        {
            if(tutorialData.Count() == 1)
            {
                if(tutorialData.First().TutorialStages.Count == 0)
                {
                    return null;
                }
 
                return tutorialData.First();
            }
            else if(tutorialData.Count() > 1)
            {
                Debug.LogError(string.Format("Shouldn't be more than one tutorial for level {0} with trigger {1}", levelId, trigger));
            }
        }
 
        return null;
    }
 
    public bool IsBoostUnlocked(BoostType boostType)
    {
        return BoostTypesUnlocked.Contains(_boostTypeStrings[(int)boostType]);
    }
 
    /// <summary>
    /// Stores the enum name, which is the same string IsBoostUnlocked looks for. The listener fires
    /// only on the first unlock, and nothing here commits the save.
    /// </summary>
    public void BoostUnlocked(BoostType boostType)
    {
        if (!IsBoostUnlocked(boostType))
        {
            BoostTypesUnlocked.Add(boostType.ToString());
            BoostTypeIsUnlocked(boostType);
        }
    }
 
    /// <summary>
    /// Example: level "005" with AFTER_LEVEL_INTRO (value 2) gives "005_2"; with NONE the key is
    /// just "005".
    /// </summary>
    private string GetSaveKey(string levelID, TutorialData.TutorialDataTrigger trigger)
    {
        var saveKey = levelID;
        if (trigger != TutorialData.TutorialDataTrigger.NONE)
        {
            saveKey += NEW_KEY_DELIM + (int)trigger;
        }
        return saveKey;
    }
 
    private bool ContainsOldKey()
    {
        var completed = _tutorialsCompleted.Value;
        return completed.Any(key => key.Contains(OLD_KEY_DELIM));
    }
 
    /// <summary>
    /// Rebuilds the whole set. Keys that fail to convert are dropped, and keys that convert to the
    /// same result collapse into one entry.
    /// </summary>
    private void ConvertOldKeys()
    {
        var newValues = new HashSet<string>();
        var completed = _tutorialsCompleted.Value;
 
        completed.ForEach(key =>
        {
            var newKey = ConvertKey(key);
            if (newKey != null)
            {
                newValues.Add(newKey);
            }
        });
        _tutorialsCompleted.Value = newValues;
    }
 
    /// <summary>
    /// Example: "005___AFTER_LEVEL_INTRO" splits into "005" and "AFTER_LEVEL_INTRO", and the parsed
    /// trigger gives "005_2". Only the first two parts are used, and a trigger name that does not
    /// parse returns null.
    /// </summary>
    private string ConvertKey(string key)
    {
        if (!key.Contains(OLD_KEY_DELIM))
        {
            return key;
        }
        string[] splits = key.Split(new string[] { OLD_KEY_DELIM }, StringSplitOptions.None);
        TutorialData.TutorialDataTrigger trigger;
 
        var parsed = EnumUtils.TryParseEnum(splits[1], out trigger);
        if(parsed)
        {
            return GetSaveKey(splits[0], trigger);
        }
        return null;
    }
 
    public bool HasTutorialBeenCompleted(string levelID, TutorialData.TutorialDataTrigger trigger)
    {
        // Skipping all tutorials makes every tutorial count as completed.
        if (SkipAllTutorial)
        {
            return true;
        }
        var completed = _tutorialsCompleted.Value;
        var completedKey = GetSaveKey(levelID, trigger);
        return completed.Contains(completedKey);
    }
 
    public void SetTutorialComplete(string levelID, TutorialData.TutorialDataTrigger triggerPoint)
    {
        var tutorialsCompleted = _tutorialsCompleted.Value;
        var key = GetSaveKey(levelID, triggerPoint);
        // Commits only when a new key is added, so repeat calls do not trigger a save.
        if (!tutorialsCompleted.Contains(key))
        {
            tutorialsCompleted.Add(key);
            SaveManager.Instance.Commit();
        }
    }
 
    /// <summary>
    /// Marks every loaded tutorial complete (for replays and automated runs), committing once.
    /// </summary>
    public void CompleteAllTutorials()
    {
        if (Tutorials == null)
        {
            return;
        }
        var tutorialsCompleted = _tutorialsCompleted.Value;
        foreach (var tutorial in Tutorials)
        {
            // Adding a key that is already in the set has no effect.
            tutorialsCompleted.Add(GetSaveKey(tutorial.Level, tutorial.DataTrigger));
        }
        SaveManager.Instance.Commit();
    }
 
    /// <summary>
    /// Marks every tutorial of each level that has a score as complete. It also marks the Moshling
    /// collection tutorial complete once any level containing Moshlings is finished. It returns
    /// without changes while PlayerData has no instance.
    /// </summary>
    public void GameProgressOccurred()
    {
        if (PlayerData.Instance == null)
        {
            return;
        }
        foreach (var levelData in PlayerData.Instance.LevelScores)
        {
            GameProgressOccurredOnLevel(levelData.Key);
        }
 
        if (MapProgressController.Instance.NumberOfLevelsContainingMoshlingsComplete() > 0)
        {
            SetTutorialComplete(MOSHLING_COLLECTION_TUTORIAL_ID, TutorialData.TutorialDataTrigger.MOSHLING_COLLECTION_OPENED);
        }
    }
 
    public void GameProgressOccurredOnLevel(string levelId)
    {
        // Includes NONE, so the plain level-id key is recorded too. Each new key triggers its own
        // commit through SetTutorialComplete.
        foreach (TutorialData.TutorialDataTrigger triggerPoint in TutorialData.TriggerValues)
        {
            SetTutorialComplete(levelId, triggerPoint);
        }
 
        // Unlocks each boost whose unlock level is this level.
        foreach (var kvp in FeatureUnlockManager.Instance.BoostUnlockLevels)
        {
            if (kvp.Value == levelId)
            {
                BoostUnlocked(kvp.Key);
            }
        }
    }
 
    public static void RegisterSaveSlots()
    {
        // The slots start with an empty set, an empty list and false respectively.
        _tutorialsCompleted = SaveManager.Instance.Save.RegisterBlobAllPlatforms("TutorialsCompleted", new Saving.HashSetSaveable<string>(new HashSet<string>()));
        _boostTypesUnlocked = SaveManager.Instance.Save.RegisterBlobAllPlatforms("BoostTypesUnlocked", new Saving.ListSaveable<string>(new List<string>()));
        _skipAllTutorial = SaveManager.Instance.Save.RegisterBlobAllPlatforms("SkipAllTutorial", new Saving.BoolSaveable(false));
    }
}
