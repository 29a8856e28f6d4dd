/*
 * Maps game sound requests to Fabric event names and mixer-preset names, and keeps the music and
 * effect volumes in PlayerPrefs. Callers pass a SoundType to PlaySound or StopSound. These turn it
 * into an event path through GetFabricEventForSoundType and post it through PublishFabricEvent.
 * Presets values go through GetFabricPresetName to the Fabric dynamic mixer, and helper methods
 * pick a preset from a map area id or a treehouse page. On Awake the stored volumes load before
 * Ready is called. The volume setters write to PlayerPrefs and AUDIO_Master but leave writing to
 * disk to SaveVolume.
 */
using UnityEngine;

/// <summary>
/// Holds the SoundOn switch, the two volume fields and the outside-audio flag captured at load; the
/// last requested preset name is static instead.
/// </summary>
public class SoundManager : DependableSingleton<SoundManager>
{
    /// <summary>
    /// PlayerPrefs keys for the stored volumes; renaming either loses saved values, and later reads
    /// then fall back to 1.0.
    /// </summary>
    private const string SFX_VOLUME_PREF_KEY = "SoundManager_SFX_Volume";
    private const string MUSIC_VOLUME_PREF_KEY = "SoundManager_Music_Volume";
    
    /// <summary>
    /// Unity stores serialized enum fields by their integer value, so new members belong at the
    /// end; inserting one in the middle shifts every later member and changes what already-saved
    /// fields mean. Each member needs a case in GetFabricPresetName, which returns null otherwise.
    /// </summary>
    [System.Serializable]
    public enum Presets
    {
        DEFAULT,
        MAP_FOREST_1,
        MAP_BEACH_1,
		MAP_CANDY_CAVES_1,
        MAP_LALALANE_1,
		MAP_CRASH_SITE_1,
		MAP_SLEEPY_HARBOUR_1,
		MAP_FUNFAIR_1,
		MAP_MOSHTROPOLIS,
        TOUCH_NODE,
        IN_GAME,
        IN_GAME_LAST_5_TURNS,
        IN_GAME_LAST_TURN,
        MOSHLING_COLLECTION,
        JELLY_ROLL,
        LOADING,
        TREEHOUSE_01,
        TREEHOUSE_02,
        TREEHOUSE_03,
        TREEHOUSE_04,
		TREEHOUSE_05,
		TREEHOUSE_06,
        LEVEL_END,
        BOSS,
        WORLDMAP
    }

    /// <summary>
    /// Values run consecutively from NONE = 0, so the same add-at-the-end rule applies. A member
    /// reaches Fabric only if GetFabricEventForSoundType has a case for it; NONE, FREEZER,
    /// MULTIPLIER and ATTRACTOR have none, so playing them posts nothing.
    /// </summary>
    [System.Serializable]
    public enum SoundType : int
    {
        NONE = 0,
        DROP,
        MATCH3,
        NO_SWAP,
        SWAP,
        TOUCH_DOWN,
        CLEAR_LINE,
        STREAK_CREATE,
        RAINBOW_CLEAR,
        RAINBOW_CREATE,
        BUBBLE_CREATE,
        BUBBLE_USE,
        MATCH_CHAIN2,
        MATCH_CHAIN3,
        MATCH_CHAIN4,
        MATCH_CHAIN5,
        MATCH_CHAIN6,
        MATCH_CHAIN7,
        MATCH_CHAIN8,
        
        DIG,
        JELLYPINO_BANG,
        BLOCKER_DESTROY,
        BLOCKER_PARTIAL_DESTROY,
        CLEAR_GEL,

        UI_PLAY,
        UI_UNLOCK,
        UI_SELECT,
        UI_BACK,
        UI_SCROLL,
        UI_LEVELCOMPLETE,
        UI_NEGATIVE,
        UI_POSITIVE,
        UI_ADDFIVE,
        UI_INVITE,
        UI_TUTORIAL,
        
        GO_BANANAS,
        BANANA_CREATE,
        HERO_EXPLODE,
        BANANA_LAST,

        BOSS_HOODOO,
        
        MOSHLING_RESCUED,
        
        JELLY_ROLL_SPIN,
        JELLY_ROLL_REEL_STOP1,
        JELLY_ROLL_REEL_STOP2,
        JELLY_ROLL_REEL_STOP3,
        JELLY_ROLL_REEL_STOP4,
        JELLY_ROLL_REEL_STOP5,
        JELLY_ROLL_SPIN_WIN,
        
        MAP_NODE_TOUCH,
        
        ITEM_DROP,
        MERGE_SMALL,
        MERGE_MEDIUM,
        MERGE_LARGE,
        COLLECTED_TREASURE,
        ITEM_COLLECT,
        
        TELEPORT_BOOST_USE,
        SHUFFLE_BOOST_USE,
        HAMMER_BOOST_USE,
        
        MAIN_MENU_MUSIC,
        AREA_AMBIENCE,
        WORLD_MAP_AMBIENCE,
        VOLCANO_SOUND,

        BOOST_SELECT,
        BOOST_DESELECT,
        UI_WHOOSH_IN,
        UNCHAIN_GUMMY,
        HOME_MATCH_PARTICLE,
        
        ADD_JELLYBEANS,
        SPEND_JELLYBEANS,
        ADD_DIAMONDS,
        SPEND_DIAMONDS,
        
        MOSHLING_MOVE,
        MOSHLING_HOME,
        
        GLUMP_SPAWN,
        GLUMP_MOVE,
        GLUMP_DEATH,
        GLUMP_DOOR_OPEN,
        GLUMP_CATCH_MOSHLING,
        GLUMP_TOUCH,
        
        LEVEL_COMPLETE_UI_STAR1,
        LEVEL_COMPLETE_UI_STAR2,
        LEVEL_COMPLETE_UI_STAR3,
        
        MOSHLING_RESCUE_ZOOM,
        MOSHLING_RESCUE_BUBBLE_BURST,
        MOSHLING_RESCUE_RESCUE_MOVE_TO_DOOR,
        
        SLUDGE_SPAWN,
        SLUDGE_DESTROY,
        HERO_LIMITER_DOOBER,
            
        MEDALLION,
        MEDALLION_DROP,
        
        COMBO_NANDN,
        COMBO_AANDN,
        COMBO_AANDA,
        COMBO_SANDN,
        COMBO_SANDA,
        COMBO_SANDS,
        
        BOSS_POPUP,
        BOSS_POPDOWN,
        BOSS_ICE,
        
        FIREWORKS,
        BOOST_BURNIE_SWING,
        BOOST_BURNIE_THROW,
        BOOST_BURNIE_EXPLOSION,
        BOOST_SHIELD_APPEAR1,
        BOOST_SHIELD_APPEAR2,
        BOOST_SHIELD_APPEAR3,
        BOOST_SHIELD_IMPACT1,
        BOOST_SHIELD_IMPACT2,
        BOOST_SHIELD_IMPACT3,
        BOOST_SHIELD_DISAPPEAR,
        BOOST_SHIELD_LOCK,
        BOOST_SHIELD_UNLOCK,
        FREEZER,
        MULTIPLIER,
        ATTRACTOR,
        DESLUDGER,

        GLUMP_CAPTURE,
        GLUMP_FREED,
        
        MUSIC_RESTART,
        MUSIC_STOP,
        
        MOSHLING_DOOR_OPEN,

        HINT_GLOW,

        ISLAND_UNLOCK,
        ISLAND_LOCKED,

        BOAT,

        YOU_WIN,
        
        AREA_BOAT_UNLOCK,
        
        RESCUED,

        HELMET_HIT,
        HELMET_HIT_OFF
    }

    /// <summary>
    /// Fabric name of the last preset requested through SwitchPreset. It is static, so it is shared
    /// across instances, and it holds null when the name lookup returns null.
    /// </summary>
    private static string currentPreset = string.Empty;

    /// <summary>
    /// Set once in InitialiseVolume and not queried again; while true, the music volume field stays
    /// at 0 and IsMusicEnabled returns false.
    /// </summary>
    private bool _musicPlayingElsewhere = false;
    private float _musicVolume = 1.0f;
    private float _sfxVolume = 1.0f;

    /// <summary>
    /// Gates PlaySound only; StopSound and SetMapScrollPercent still reach Fabric when it is false.
    /// </summary>
    public bool SoundOn { get; set; }

    /// <summary>
    /// SoundOn starts true, so sounds play until a caller switches it off.
    /// </summary>
    public SoundManager()
    {
        SoundOn = true;
    }

    /// <summary>
    /// base.Awake runs first, then the stored volumes load, and Ready comes last so the volume
    /// getters already return stored values by then.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        InitialiseVolume();
        Ready();
    }

    /// <summary>
    /// Loads both volumes into the fields, defaulting to 1.0 when nothing is stored; it does not
    /// push them to AUDIO_Master. If outside audio is reported, only the music field is zeroed, so
    /// the stored music preference stays intact.
    /// </summary>
    public void InitialiseVolume()
    {
        _sfxVolume = PlayerPrefs.GetFloat(SFX_VOLUME_PREF_KEY, 1.0f);
        _musicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME_PREF_KEY, 1.0f);
        
        _musicPlayingElsewhere = DeviceManager.IsAudioPlayingElsewhere();

        if (_musicPlayingElsewhere)
        {
            _musicVolume = 0.0f;
        }
    }

    /// <summary>
    /// Reflects the flag as of the last InitialiseVolume call, not the current device state.
    /// </summary>
    public bool IsMusicEnabled()
    {
        return !_musicPlayingElsewhere;
    }

    /// <summary>
    /// The preference and AUDIO_Master get vol in every case, but the field behind GetMusicVolume
    /// changes only when no outside audio was reported. For example, with the flag set,
    /// SetMusicVolume(0.5f) stores 0.5 and sets AUDIO_Master.MusicVolume to 0.5, while
    /// GetMusicVolume keeps returning 0.
    /// </summary>
    public void SetMusicVolume(float vol)
    {
        if (!_musicPlayingElsewhere)
        {
            _musicVolume = vol;
        }

        PlayerPrefs.SetFloat(MUSIC_VOLUME_PREF_KEY, vol);
        AUDIO_Master.Instance.MusicVolume = vol;
    }

    /// <summary>
    /// Effects have no outside-audio check: the field, the preference and AUDIO_Master all take vol
    /// as given, with no clamping here.
    /// </summary>
    public void SetSoundVolume(float vol)
    {
        _sfxVolume = vol;
        PlayerPrefs.SetFloat(SFX_VOLUME_PREF_KEY, vol);
        AUDIO_Master.Instance.SFXVolume = vol;
    }

    /// <summary>
    /// The setters only stage values in PlayerPrefs; this writes them to disk, so call it after a
    /// run of volume changes.
    /// </summary>
    public void SaveVolume()
    {
        PlayerPrefs.Save();
    }

    public float GetMusicVolume()
    {
        return _musicVolume;
    }

    public float GetSoundVolume()
    {
        return _sfxVolume;
    }

	/// <summary>
	/// Looks up the event path for the type and posts a play action. When SoundOn is false it
	/// returns before the lookup, so nothing is posted.
	/// </summary>
	public void PlaySound(SoundType soundType)
	{
        if (!SoundOn)
        {
            return;
        }
        
        string fabricEvent = GetFabricEventForSoundType(soundType);
        PublishFabricEvent(fabricEvent, Fabric.EventAction.PlaySound);
	}	

	/// <summary>
	/// Not gated by SoundOn, so a sound that started before SoundOn was cleared can still be
	/// stopped.
	/// </summary>
	public void StopSound(SoundType soundType)
	{
		string fabricEvent = GetFabricEventForSoundType( soundType );
        PublishFabricEvent(fabricEvent, Fabric.EventAction.StopSound);
	}

    /// <summary>
    /// Does nothing when Fabric's EventManager has no instance. It skips a null event name without
    /// logging; unmapped SoundType values produce that null. A non-null name that PostEvent rejects
    /// is logged as an error, not thrown.
    /// </summary>
    private void PublishFabricEvent(string soundEvent, Fabric.EventAction eventAction)
    {
        Fabric.EventManager instance = Fabric.EventManager.Instance;
        if (instance == null)
        {
            return;
        }

        if (soundEvent != null && !Fabric.EventManager.Instance.PostEvent(soundEvent, eventAction, null, null))
        {
            Debug.LogError(string.Format("Failed to post Audio Event : {0}", soundEvent));
        }
    }

    /// <summary>
    /// Stores the Fabric name in the static field, then calls the mixer only when its currently
    /// switched preset differs. Repeated calls with the same preset therefore don't switch it
    /// again.
    /// </summary>
    public void SwitchPreset(Presets preset)
    {
        currentPreset = GetFabricPresetName(preset);
        if (Fabric.GetDynamicMixer.Instance()._currentSwitchedPreset != currentPreset)
        {
            SwitchToPreset(currentPreset);
        }
    }

    /// <summary>
    /// This parameter shadows the static field of the same name, so the Default substitution below
    /// changes only the name sent to the mixer. A null or empty name can arise only from a Presets
    /// value outside the declared members, and it becomes Default.
    /// </summary>
    private void SwitchToPreset(string currentPreset)
    {
        if (string.IsNullOrEmpty(currentPreset))
        {
            currentPreset = GetFabricPresetName(Presets.DEFAULT);
        }

        Fabric.GetDynamicMixer.Instance().SwitchPreset(currentPreset);
    }

    /// <summary>
    /// The result depends on chainIndex alone: 0 gives MATCH3, 1 to 7 give MATCH_CHAIN2 to
    /// MATCH_CHAIN8, and any other value, negative or 8 and up, falls back to MATCH_CHAIN5. For
    /// example, chainIndex 3 returns MATCH_CHAIN4 and chainIndex 9 returns MATCH_CHAIN5.
    /// </summary>
    public SoundType GetSoundTypeForMatch(int matchCount, int chainIndex)
    {
        if (chainIndex == 0)
        {
            return SoundType.MATCH3;
        }

        switch (chainIndex)
        {
            case 1:
                return SoundType.MATCH_CHAIN2;
            case 2:
                return SoundType.MATCH_CHAIN3;
            case 3:
                return SoundType.MATCH_CHAIN4;
            case 4:
                return SoundType.MATCH_CHAIN5;
            case 5:
                return SoundType.MATCH_CHAIN6;
            case 6:
                return SoundType.MATCH_CHAIN7;
            case 7:
                return SoundType.MATCH_CHAIN8;
        }

        return SoundType.MATCH_CHAIN5;
    }

    /// <summary>
    /// Every declared Presets member has a case here. Null comes back only for an integer cast
    /// outside the enum, and SwitchToPreset then uses Default.
    /// </summary>
    public string GetFabricPresetName(Presets preset)
    {
        switch (preset)
        {
            case Presets.DEFAULT:
                return "Default";
            case Presets.MAP_FOREST_1:
                return "Preset/Forest01";
            case Presets.MAP_BEACH_1:
                return "Preset/Beach01";
			case Presets.MAP_CANDY_CAVES_1:
				return "Preset/Caves01";
            case Presets.MAP_LALALANE_1:
                return "Preset/Lala01";
			case Presets.MAP_CRASH_SITE_1:
				return "Preset/Crash01";
			case Presets.MAP_SLEEPY_HARBOUR_1:
				return "Preset/Sleepy01";
			case Presets.MAP_FUNFAIR_1:
				return "Preset/Funfair01";
			case Presets.MAP_MOSHTROPOLIS:
				return "Preset/Moshtropolis";
            case Presets.TOUCH_NODE:
                return "Preset/TouchNode";
            case Presets.IN_GAME:
                return "Preset/Play";
            case Presets.IN_GAME_LAST_5_TURNS:
                return "Preset/Last5";
            case Presets.IN_GAME_LAST_TURN:
                return "Preset/Last1";
            case Presets.MOSHLING_COLLECTION:
                return "Preset/Moshling";
            case Presets.JELLY_ROLL:
                return "Preset/JellySpin";
            case Presets.LOADING:
                return "Preset/Loading";
            case Presets.TREEHOUSE_01:
                return "Preset/Treehouse01";
            case Presets.TREEHOUSE_02:
                return "Preset/Treehouse02";
            case Presets.TREEHOUSE_03:
                return "Preset/Treehouse03";
            case Presets.TREEHOUSE_04:
                return "Preset/Treehouse04";
			case Presets.TREEHOUSE_05:
				return "Preset/Treehouse05";
			case Presets.TREEHOUSE_06:
				return "Preset/Treehouse06";
            case Presets.LEVEL_END:
                return "Preset/LevelEnd";
            case Presets.BOSS:
                return "Preset/Boss";
            case Presets.WORLDMAP:
                return "Preset/MetaMap";
        }

        return null;
    }

	
	/// <summary>
	/// Returns the Fabric event path for a sound, or null for NONE and any member without a case,
	/// which PublishFabricEvent then skips. A new SoundType needs a case here, or playing it does
	/// nothing.
	/// </summary>
	public string GetFabricEventForSoundType( SoundType soundType ) 
	{
		switch(soundType)
		{
			case SoundType.DROP: 
				return "Gameplay/Basic/Drop";
			case SoundType.MATCH3: 
				return "Gameplay/Basic/Match3";
			case SoundType.NO_SWAP: 
				return "Gameplay/Basic/NoSwap";
			case SoundType.SWAP:
				return "Gameplay/Basic/Swap";
			case SoundType.TOUCH_DOWN:
				return "Gameplay/Basic/Touch";
			case SoundType.CLEAR_LINE:  
				return "Gameplay/Match4/StreakUse";
			case SoundType.STREAK_CREATE: 
				return "Gameplay/Match4/StreakCreate";
			case SoundType.RAINBOW_CLEAR: 
				return "Gameplay/Match5/RainbowUse";
			case SoundType.RAINBOW_CREATE: 
				return "Gameplay/Match5/RainbowCreate";
			case SoundType.BUBBLE_CREATE: 
				return "Gameplay/MatchTL/BubbleCreate";
			case SoundType.BUBBLE_USE: 
				return "Gameplay/MatchTL/BubbleUse";
			case SoundType.MATCH_CHAIN2: 
				return "Gameplay/Basic/Match_Chain02";
			case SoundType.MATCH_CHAIN3: 
				return "Gameplay/Basic/Match_Chain03";
			case SoundType.MATCH_CHAIN4: 
				return "Gameplay/Basic/Match_Chain04";
			case SoundType.MATCH_CHAIN5: 
				return "Gameplay/Basic/Match_Chain05";
			case SoundType.MATCH_CHAIN6: 
				return "Gameplay/Basic/Match_Chain06";
			case SoundType.MATCH_CHAIN7: 
				return "Gameplay/Basic/Match_Chain07";
			case SoundType.MATCH_CHAIN8: 
				return "Gameplay/Basic/Match_Chain08";
			case SoundType.DIG: 
				return "Gameplay/Extras/Dirt";
			case SoundType.JELLYPINO_BANG: 
				return "Gameplay/Extras/Jellybeno";
			case SoundType.BLOCKER_DESTROY: 
				return "Gameplay/Extras/Rock";
			case SoundType.BLOCKER_PARTIAL_DESTROY: 
				return "Gameplay/Extras/PartialRock";
			case SoundType.CLEAR_GEL: 
				return "Gameplay/Extras/Gel";
			case SoundType.GO_BANANAS: 
				return "Gameplay/Win/GoBananas";

			case SoundType.BANANA_CREATE: 
				return "Gameplay/Extras/BananaCreate";
			case SoundType.HERO_EXPLODE: 
				return "Gameplay/Extras/HeroExplode";
			case SoundType.BANANA_LAST: 
				return "Gameplay/Extras/LastBanana";


			case SoundType.UI_PLAY: 
				return "UI/Play";
			case SoundType.UI_UNLOCK: 
				return "UI/Unlock";
			case SoundType.UI_SELECT: 
				return "UI/Select";
			case SoundType.UI_BACK: 
				return "UI/Back";
			case SoundType.UI_SCROLL: 
				return "UI/Scroll";
			case SoundType.UI_NEGATIVE: 
				return "UI/NoLives";
			case SoundType.UI_POSITIVE: 
				return "UI/Positive";
			case SoundType.UI_LEVELCOMPLETE: 
				return "UI/LevelComplete";
			case SoundType.UI_ADDFIVE: 
				return "UI/AddFive";
			case SoundType.UI_INVITE: 
				return "UI/Invite";
			case SoundType.UI_TUTORIAL: 
				return "UI/Tutorial";

			case SoundType.BOSS_HOODOO: 
				return "Gameplay/Boss/HooDoo";

			case SoundType.MOSHLING_RESCUED: 
				return "Gameplay/Extras/MoshlingRescue";

			// Jelly Roll
			case SoundType.JELLY_ROLL_SPIN: 
				return "JellySpin/Spin";
			case SoundType.JELLY_ROLL_REEL_STOP1: 
				return "JellySpin/ReelStop01";
			case SoundType.JELLY_ROLL_REEL_STOP2: 
				return "JellySpin/ReelStop02";
			case SoundType.JELLY_ROLL_REEL_STOP3: 
				return "JellySpin/ReelStop03";
			case SoundType.JELLY_ROLL_REEL_STOP4: 
				return "JellySpin/ReelStop04";
			case SoundType.JELLY_ROLL_REEL_STOP5: 
				return "JellySpin/ReelStop05";
			case SoundType.JELLY_ROLL_SPIN_WIN: 
				return "JellySpin/Win";

			case SoundType.MAP_NODE_TOUCH: 
				return "UI/TouchLocked";

			case SoundType.ITEM_DROP:
				return "Gameplay/Extras/Item";
			
			case SoundType.MERGE_SMALL:
				return "Gameplay/Extras/MergeSmall";
			case SoundType.MERGE_MEDIUM:
				return "Gameplay/Extras/MergeMedium";
			case SoundType.MERGE_LARGE:
				return "Gameplay/Extras/MergeLarge";
			
			case SoundType.COLLECTED_TREASURE:
				return "Gameplay/Extras/CollectedTreasure";

			case SoundType.ITEM_COLLECT:
				return "Gameplay/Extras/CollectItem";

			case SoundType.TELEPORT_BOOST_USE:
				return "Gameplay/Special/Teleport";
			case SoundType.SHUFFLE_BOOST_USE:
				return "Gameplay/Special/Shuffle";
			case SoundType.HAMMER_BOOST_USE:
				return "Gameplay/Special/Hammer";

			// Unlike most entries, this event name has no folder prefix, so it is posted exactly
			// as written.
			case SoundType.MAIN_MENU_MUSIC: 
				return "Music_Main";

			case SoundType.AREA_AMBIENCE: 
				return "Ambience/MapAmbience";

			case SoundType.WORLD_MAP_AMBIENCE: 
					return "Ambience/MetaMap";

			case SoundType.VOLCANO_SOUND:
					return "Gameplay/Extras/Volcano";
				
			case SoundType.BOOST_SELECT:
					return "UI/BoostSelect";
			
			case SoundType.BOOST_DESELECT:
					return "UI/BoostDeselect";
			
			case SoundType.UI_WHOOSH_IN:
					return "UI/WhooshIn";

			case SoundType.UNCHAIN_GUMMY:
					return "Gameplay/Extras/Unchain";

			case SoundType.HOME_MATCH_PARTICLE:
					return "Gameplay/Extras/Particle";
			
			case SoundType.ADD_JELLYBEANS:
					return "UI/AddedBeans";

			case SoundType.SPEND_JELLYBEANS:
					return "UI/SpendBeans";

			case SoundType.ADD_DIAMONDS:
					return "UI/AddedDiamonds";

			case SoundType.SPEND_DIAMONDS:
					return "UI/SpendDiamonds";

			case SoundType.MOSHLING_MOVE:
					return "Gameplay/Basic/MoshlingMove";
			
			case SoundType.MOSHLING_HOME:
					return "Gameplay/Basic/MoshlingHome";
			
			case SoundType.GLUMP_SPAWN:
					return "Gameplay/Glumps/Spawn";
			
			case SoundType.GLUMP_MOVE:
					return "Gameplay/Glumps/Move";
			
			case SoundType.GLUMP_DOOR_OPEN:
					return "Gameplay/Basic/GlumpDoor";

			case SoundType.GLUMP_DEATH:
					return "Gameplay/Glumps/Death";

			case SoundType.GLUMP_CATCH_MOSHLING:
					return "Gameplay/Glumps/Capture";

			case SoundType.GLUMP_TOUCH:
					return "Gameplay/Glumps/Touch";

			case SoundType.LEVEL_COMPLETE_UI_STAR1:
					return "Rescue/Star01";

			case SoundType.LEVEL_COMPLETE_UI_STAR2:
					return "Rescue/Star02";

			case SoundType.LEVEL_COMPLETE_UI_STAR3:
					return "Rescue/Star03";

			case SoundType.MOSHLING_RESCUE_ZOOM:
					return "Rescue/Zoom";

			case SoundType.MOSHLING_RESCUE_BUBBLE_BURST:
					return "Rescue/BubbleBurst";

			case SoundType.MOSHLING_RESCUE_RESCUE_MOVE_TO_DOOR:
					return "Rescue/Rescued";

			case SoundType.SLUDGE_SPAWN:
					return "Gameplay/Extras/SludgeSpawn";

			case SoundType.SLUDGE_DESTROY:
					return "Gameplay/Extras/SludgeDestroy";
				
			case SoundType.HERO_LIMITER_DOOBER:
					return "Gameplay/Extras/Explode";

			case SoundType.MEDALLION:
					return "UI/Medallion";

			case SoundType.MEDALLION_DROP:
					return "UI/MedallionDrop";
			
			case SoundType.COMBO_NANDN:
					return "Combos/NandN";

			
			case SoundType.COMBO_AANDN:
					return "Combos/AandN";

			
			case SoundType.COMBO_AANDA:
					return "Combos/AandA";

			
			case SoundType.COMBO_SANDN:
					return "Combos/SandN";
			
			
			case SoundType.COMBO_SANDA:
					return "Combos/SandA";
			
			
			case SoundType.COMBO_SANDS:
					return "Combos/SandS";
			
			case SoundType.BOSS_POPUP:
					return "Boss/PopUp";
			
			case SoundType.BOSS_POPDOWN:
					return "Boss/PopDown";
				
			case SoundType.BOSS_ICE:
					return "Boss/Ice";

			case SoundType.FIREWORKS:
					return "UI/Fireworks";

			case SoundType.BOOST_BURNIE_SWING :
					return "Gameplay/Special/Burnie_Swing";

			case SoundType.BOOST_BURNIE_THROW :
					return "Gameplay/Special/Burnie_Throw";

			case SoundType.BOOST_BURNIE_EXPLOSION :
					return "Gameplay/Special/Burnie_Explo";

			case SoundType.BOOST_SHIELD_APPEAR1:
					return "Gameplay/Special/Shield_Appear_01";

			case SoundType.BOOST_SHIELD_APPEAR2:
					return "Gameplay/Special/Shield_Appear_02";

			case SoundType.BOOST_SHIELD_APPEAR3:
					return "Gameplay/Special/Shield_Appear_03";

			case SoundType.BOOST_SHIELD_IMPACT1:
					return "Gameplay/Special/Shield_Impact_01";

			case SoundType.BOOST_SHIELD_IMPACT2:
					return "Gameplay/Special/Shield_Impact_02";

			case SoundType.BOOST_SHIELD_IMPACT3:
					return "Gameplay/Special/Shield_Impact_03";

			case SoundType.BOOST_SHIELD_DISAPPEAR:
					return "Gameplay/Special/Shield_Disappear";

			case SoundType.BOOST_SHIELD_LOCK:
					return "Gameplay/Special/Shield_Lock";

			case SoundType.BOOST_SHIELD_UNLOCK:
					return "Gameplay/Special/Shield_Unlock";

			case SoundType.DESLUDGER :
					return "Gameplay/Special/Desludger";

			// Same event path as GLUMP_CATCH_MOSHLING above, so both members play one sound.
			case SoundType.GLUMP_CAPTURE:
					return "Gameplay/Glumps/Capture";
				
			case SoundType.GLUMP_FREED:
					return "Gameplay/Glumps/Freed";

			// When posted through PlaySound, both of these are blocked while SoundOn is false, the
			// stop event included.
			case SoundType.MUSIC_RESTART:
					return "Music/Restart";
				
			case SoundType.MUSIC_STOP:
					return "Music/Stop";
			
			case SoundType.MOSHLING_DOOR_OPEN:
					return "Gameplay/Basic/MoshlingDoor";

			case SoundType.HINT_GLOW:
					return "UI/BoostHint";
			
			case SoundType.ISLAND_UNLOCK:
					return "Metamap/IslandUnlock";
			
			case SoundType.ISLAND_LOCKED:
					return "UI/IslandLocked";

			case SoundType.BOAT:
					return "MetaMap/Boat";

			case SoundType.YOU_WIN:
					return "UI/YouWin";
			
			case SoundType.AREA_BOAT_UNLOCK:
				return "Map/Boat";
			
			case SoundType.RESCUED:
				return "UI/Rescued";

			case SoundType.HELMET_HIT:
				return "Gameplay/Glumps/Chevron";

			case SoundType.HELMET_HIT_OFF:
				return "Gameplay/Glumps/Unhat";

			default:
				return null;
		}
	}
	
	
	
	/// <summary>
	/// Casts the int to MapArea.MapAreaId without a range check. Any id with no case, including
	/// out-of-range values, gets MAP_LALALANE_1. For example, an id that casts to forest returns
	/// MAP_FOREST_1, and an unlisted id returns MAP_LALALANE_1.
	/// </summary>
	public Presets GetPresetForMapArea(int areaId)
	{
        switch ((MapArea.MapAreaId)areaId)
        {
            case MapArea.MapAreaId.forest:
                return Presets.MAP_FOREST_1;
            case MapArea.MapAreaId.beach:
                return Presets.MAP_BEACH_1;
            case MapArea.MapAreaId.candyCaves:
                return Presets.MAP_CANDY_CAVES_1;
            case MapArea.MapAreaId.lalalane:
                return Presets.MAP_LALALANE_1;
            case MapArea.MapAreaId.crashSite:
                return Presets.MAP_CRASH_SITE_1;
            case MapArea.MapAreaId.sleepyHarbour:
                return Presets.MAP_SLEEPY_HARBOUR_1;
            case MapArea.MapAreaId.funfair:
                return Presets.MAP_FUNFAIR_1;
            case MapArea.MapAreaId.moshtropolis:
                return Presets.MAP_MOSHTROPOLIS;
                
            default:
                return Presets.MAP_LALALANE_1;
        }
	}
	
	/// <summary>
	/// Pages are zero-based: 0 to 5 map to TREEHOUSE_01 to TREEHOUSE_06, and anything else, such as
	/// 6 or -1, falls back to TREEHOUSE_01.
	/// </summary>
	public Presets GetPresetForTreehousePage(int page)
	{
        switch (page)
        {
            case 0:
                return Presets.TREEHOUSE_01;
            case 1:
                return Presets.TREEHOUSE_02;
            case 2:
                return Presets.TREEHOUSE_03;
            case 3:
                return Presets.TREEHOUSE_04;
			case 4:
				return Presets.TREEHOUSE_05;
			case 5:
				return Presets.TREEHOUSE_06;
            default:
                return Presets.TREEHOUSE_01;
        }
	}
	
	/// <summary>
	/// Feeds the value into the Ambience_mix parameter of the event that AREA_AMBIENCE maps to, so
	/// changing that mapping also moves where this parameter lands. It posts no event, ignores
	/// SoundOn and passes the value through unscaled.
	/// </summary>
	public void SetMapScrollPercent(float mapScrollPercent)
	{
		Fabric.EventManager.Instance.SetParameter(GetFabricEventForSoundType(SoundType.AREA_AMBIENCE) , "Ambience_mix" , mapScrollPercent , null);
	}
}
