/*
 * Drives the in-level target panel. Each SetupFor* call writes a localisation key into the
 * description label and turns on the sub-panel for that game mode while turning the others off;
 * the boss setup leaves every sub-panel off. Reset clears per-level state in the drop, harvest,
 * collection-animation and boss parts, but leaves the choice of panel to the next setup. In boss
 * levels, ShowBoss comes first, then BossMechanicsBeginning and TurnComplete around each turn,
 * each handing a callback to the boss widget's animations. ShowHintHighlight plays an
 * orientation-specific clip, and a coroutine hides it after a delay.
 */
using System.Collections;
using Match3;
using UnityEngine;
using CommonTypes;


/// <summary>
/// This is the target UI displayed during a level.
/// </summary>
public class TargetBoxHUDUI : MonoBehaviour {

	/// <summary>
	/// Taken from this object in Awake. Reset uses it without a null check, so it expects an
	/// Animation component here; the highlight methods work without one.
	/// </summary>
	private Animation 	   m_highlightAnimation;
	/// <summary>
	/// Hidden in Awake and Reset, and shown only while a hint highlight runs.
	/// </summary>
	[SerializeField]private UISprite _highlightSprite;

	public UILabel         _DescriptionLabel;
	public UILabel         _SingleValueLabel;
	public DroppableTargetUI _DroppableTargetUI;
	public ClearUI         _ClearUI;
	public UnityEngine.GameObject _MergeUI;
	public DigUI           _DigUI;
	public HarvestTargetsUI _HarvestTargetsUI;
	public HomeTargetsUI   _HomeTargetsUI;
	public UIWidget        _Background;
	public MoshlingCollectionAnimHUD _MoshlingCollectionAnim;
	public UnityEngine.GameObject _fezOwl;
	public TargetBoss _TargetBoss;

	/// <summary>
	/// Visibility of the owl character, set by most setups. Both accessors do nothing when _fezOwl
	/// is null, which includes after Awake destroys it, because Unity's equality treats a destroyed
	/// object as null; the getter then returns false.
	/// </summary>
	public bool ShowingTopCharacter
	{
		get
		{
			if(_fezOwl != null) {
				return _fezOwl.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(_fezOwl != null){
				_fezOwl.gameObject.SetActive(value);
			}
		}
	}

	// ----------------------------------------------------------------------

	private void Awake()
	{
		m_highlightAnimation = GetComponent<Animation>();

		//destroy the fez owl gameObject if we don't use it, instead of just deactivating it, so nothing tries to animate it.
		if(_fezOwl != null && Defines.ShowFezOwl == false)
		{
			// DestroyImmediate removes it at once rather than at frame end, so later
			// ShowingTopCharacter calls already see it as null.
			DestroyImmediate(_fezOwl);
		}
		if(_highlightSprite != null)
		{
			_highlightSprite.gameObject.SetActive(false);
		}
	}
	

	/// <summary>
	/// The references used here have no null checks, so each must be assigned in the inspector. No
	/// panel is switched on or off here.
	/// </summary>
	public void Reset(){
		_DroppableTargetUI.Cleanup();
		_HarvestTargetsUI.Cleanup();

		_MoshlingCollectionAnim.StopAnimation();
		m_highlightAnimation.Stop();
		if(_highlightSprite != null)
		{
			_highlightSprite.gameObject.SetActive(false);
		}
		_TargetBoss.Reset();
	}

	/// <summary>
	/// The label formats its own localisation string with the score. This is the only setup that
	/// leaves ShowingTopCharacter as the previous setup left it.
	/// </summary>
	public void SetupForScore(int targetScore)
	{
		_DescriptionLabel.locaKey = "GAME_MODE_LABEL_SCORE";
		_SingleValueLabel.FormatFromLocaKey(targetScore);

		_SingleValueLabel.gameObject.SetActive(true); 
		_DroppableTargetUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HomeTargetsUI.gameObject.SetActive(false);
		_MergeUI.gameObject.SetActive(false);
	}

	// --------------------------------------------------------------
	// Moshling collection anim

	public void ShowDigMoshlingCollectedAnimation(Moshling moshling, Vector2Int moshlingStartBoardPos, System.Action completeAction, System.Action readyForWinTextAction)
	{
		// The moshling flies to the dig panel's texture object, so SetupForDig should have run
		// first; the home version below flies to a board position instead.
		_MoshlingCollectionAnim.SetupForMoshlingWin(moshling, moshlingStartBoardPos, ((Component)_DigUI._MoshlingTexture).gameObject, completeAction, readyForWinTextAction);
	}

	public void ShowHomeMoshlingCollectedAnimation(Moshling moshling, Vector2Int moshlingStartBoardPos, Vector2Int moshlingHomeBoardPos, System.Action completeAction, System.Action readyForWinTextAction)
	{
		_MoshlingCollectionAnim.SetupForMoshlingWin(moshling, moshlingStartBoardPos, moshlingHomeBoardPos, completeAction, readyForWinTextAction);
	}

	// --------------------------------------------------------------
	// Done with Moshling Collection Anim

	public void ChangeDigTargetToDoor()
	{
		_DigUI.ChangeToDoor();
	}

	public void ChangeDigTargetToOpenDoor() {
		_DigUI.ChangeToOpenDoor();
	}
	
	public void SetupForDig(Match3.DigLevelModeInfo digLevelModeInfo, Moshling moshling)
	{
		_DescriptionLabel.locaKey = "GAME_MODE_LABEL_DIG";

		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(true);
		_HomeTargetsUI.gameObject.SetActive(false);

		_DigUI.Setup(moshling, digLevelModeInfo);
		_MergeUI.gameObject.SetActive(false);

		ShowingTopCharacter = true;
	}

	public void SetupForDrop(Match3.DropLevelModeInfo dropLevelModeInfo, Moshling moshling)
	{
		_DescriptionLabel.locaKey = "GAME_MODE_LABEL_DROP";

		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(true);
		_ClearUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_HomeTargetsUI.gameObject.SetActive(false);
		_MergeUI.gameObject.SetActive(false);

		_DroppableTargetUI.Setup(dropLevelModeInfo, moshling);

		ShowingTopCharacter = true;
	}

	public void SetupForClear(Match3.ClearLevelModeInfo clearLevelModeInfo)
	{
		_DescriptionLabel.locaKey = "GAME_MODE_LABEL_CLEAR";

		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(true);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HomeTargetsUI.gameObject.SetActive(false);

		_ClearUI.Setup(clearLevelModeInfo);
		_MergeUI.gameObject.SetActive(false);

		ShowingTopCharacter = true;
	}

	public void SetupForHarvest(Match3.HarvestLevelModeInfo harvestLevelModeInfo)
	{
		_DescriptionLabel.locaKey = "GAME_MODE_LABEL_HARVEST";
		
		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(true);
		_HomeTargetsUI.gameObject.SetActive(false);
		_MergeUI.gameObject.SetActive(false);
		
		_HarvestTargetsUI.Setup(harvestLevelModeInfo);
		
		ShowingTopCharacter = true;
	}

	/// <summary>
	/// No sub-panel is switched on here; the boss widget itself is shown later by ShowBoss, which
	/// also hides the owl again.
	/// </summary>
	public void SetupForBoss(Match3.HarvestLevelModeInfo harvestLevelModeInfo, PlayerRef playerRef)
	{
		_DescriptionLabel.locaKey = "GAME_MODE_LABEL_BOSS";

		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_HomeTargetsUI.gameObject.SetActive(false);
		_MergeUI.gameObject.SetActive(false);

		ShowingTopCharacter = false;
	}

	public void SetupForHome(HomeLevelModeInfo homeLevelModeInfo)
	{
		_DescriptionLabel.locaKey = homeLevelModeInfo.IsMultiColor ? "GAME_MODE_LABEL_HOME_MULTI_COLOR" : "GAME_MODE_LABEL_HOME";
		
		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_HomeTargetsUI.gameObject.SetActive(true);
		// This repeats the earlier clear-display line. The merge display is switched off here as
		// well, so it does not stay visible from the previous Setup.
		_ClearUI.gameObject.SetActive (false);
		_MergeUI.gameObject.SetActive(false);
		
		_HomeTargetsUI.Setup(homeLevelModeInfo);
		// Runs after the key above is set, so a level with BlockingGemInfo ends up with the smash
		// key instead.
		UpdateWithHomeLevelModeInfo (homeLevelModeInfo);

		ShowingTopCharacter = true;
	}

	public void SetupForMerge()
	{
		_DescriptionLabel.locaKey = "GAME_MODE_TITLE_SUPERMERGE";

		_SingleValueLabel.gameObject.SetActive(false);
		_DroppableTargetUI.gameObject.SetActive(false);
		_HarvestTargetsUI.gameObject.SetActive(false);
		_ClearUI.gameObject.SetActive(false);
		_DigUI.gameObject.SetActive(false);
		_HomeTargetsUI.gameObject.SetActive(false);
		_MergeUI.gameObject.SetActive(true);

		ShowingTopCharacter = true;
	}

	public void ShowBoss()
	{
		_TargetBoss.gameObject.SetActive(true);
		ShowingTopCharacter = false;
	}

	public void BossMechanicsBeginning(System.Action processedCallback)
	{
		// The callback goes to the boss widget's disappear animation, which decides when to call
		// it.
		_TargetBoss.PlayDisappearAnim(processedCallback);
	}

	/// <summary>
	/// The callback is passed on only while the boss widget is active. Otherwise it is never
	/// invoked, so callers in non-boss levels must not wait on it.
	/// </summary>
	public void TurnComplete(System.Action processedCallback)
	{
		if(_TargetBoss.gameObject.activeSelf)
		{
			_TargetBoss.PlayAppearAnim(processedCallback);
		}
	}
	/// <summary>
	/// In portrait the clip played is TargetBoxHighlight_portrait, otherwise TargetBoxHighlight.
	/// Each call starts its own hide coroutine. For example, a call with 3 followed one second
	/// later by another with 3 hides everything 3 seconds after the first call, which is only 2
	/// seconds into the second.
	/// </summary>
	public void ShowHintHighlight(float duration)
	{
		if(_highlightSprite != null)
		{
			_highlightSprite.gameObject.SetActive(true);
		}
		string animationPrefix = "TargetBoxHighlight";

		if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceOrientationMode.Portrait)
		{
			animationPrefix += "_portrait";
		}
		if(m_highlightAnimation != null)
		{
			m_highlightAnimation.Play(animationPrefix);
		}
		StartCoroutine(WaitAndHideHighlight(duration));
	}

	IEnumerator WaitAndHideHighlight(float waitTime)
	{
		// WaitForSeconds counts scaled time, so a zero timescale delays the hide.
		yield return new WaitForSeconds(waitTime);
		if(_highlightSprite != null){
			_highlightSprite.gameObject.SetActive(false);
		}
		if(m_highlightAnimation != null)
		{
			m_highlightAnimation.Stop();
		}
	}

	/// <summary>
	/// A non-null BlockingGemInfo takes priority over the colour mode: the smash key is set and the
	/// method returns early.
	/// </summary>
	public void UpdateWithHomeLevelModeInfo(HomeLevelModeInfo homeLevelModeInfo)
	{
		if(homeLevelModeInfo.BlockingGemInfo != null)
		{
			_DescriptionLabel.locaKey = "GAME_MODE_LABEL_HOME_SMASH";
			return;
		}
		
		_DescriptionLabel.locaKey = homeLevelModeInfo.IsMultiColor ? "GAME_MODE_LABEL_HOME_MULTI_COLOR" : "GAME_MODE_LABEL_HOME";
	}
}
