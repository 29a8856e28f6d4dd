using System;
using UnityEngine;

public class MapLevelPortraitPopup : UIWindow<MapLevelPortraitPopup>
{
	#region Variables

	public UIEventListener _PlayButton;
	public LeaderboardUI _LeaderboardUI;
	public UILabel _GameModeLabel;

	private LevelNode _levelNode;

	/// <summary>
	/// The play action of the level.
	/// </summary>
	private Action _playLevelAction = () => { };

	#endregion
	
	#region Life Cycle Methods
	
	protected override void Awake()
	{
		// The handler is added before base.Awake so that it is in place when the window starts up.
		_PlayButton.onClick += delegate (GameObject go) { PlayButtonPressed(); };

		base.Awake();
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets the current level.
	/// </summary>
	/// <value>The current level.</value>
	public string CurrentLevel
	{
		get { return _levelNode != null ? _levelNode.UniqueLevelName : string.Empty; }
	}

	#endregion
	
	#region Window Managing
	
	/// <summary>
	/// Initialize for the level and opens the window.
	/// </summary>
	/// <param name="levelId">Index of the level.</param>
	/// <param name="playLevelAction">Action for playing the level.</param>
	public static void SetupAndOpen( string levelId, Action playLevelAction )
	{
		// An already open popup is only re-set up for the new level rather than opened a second
		// time.
		if ( IsUIWindowOpen() )
		{
			Instance.Setup( levelId, playLevelAction );
		}
		else
		{
			OpenUIWindow( 
				WindowStackController.Instance.GameWindowStack, 
				
				delegate ( object popup ) {

					((MapLevelPortraitPopup)popup).Setup(levelId, playLevelAction);
					
				}, delegate ( object theWindow ) {},
				
				delegate () {} );
		}
	}
	
	public override bool ShouldUseBlur 			{ get { return false; } }
	public override bool IsModalWindow 			{ get { return false; } }
	
	#endregion

	#region Private Methods

	/// <summary>
	/// Setup the window for the specified level and action.
	/// </summary>
	/// <param name="levelId">Level identifier.</param>
	/// <param name="playLevelAction">Action for playing the level.</param>
	private void Setup( string levelId, Action playLevelAction )
	{
		_playLevelAction = playLevelAction;

		_levelNode = LevelDescriptionUtils.ConstructCorrectLevelDescription(levelId);

		// Only nodes of type LEVEL get a mode label and a leaderboard, and the rest keep the
		// previous label.
		if(_levelNode.NodeType == LevelNode.LevelNodeType.LEVEL)
		{
			var levelDescription = (LevelDescription)_levelNode;

			string levelModeLabel = (levelDescription.IsBossBattle ? "BOSS" : levelDescription.LevelMode.ToString().ToUpper());

			// Builds a key such as "GAME_MODE_TITLE_BOSS", or the mode name upper-cased, for
			// example "GAME_MODE_TITLE_" plus the mode.
			_GameModeLabel.locaKey = "GAME_MODE_TITLE_" + levelModeLabel;

			// The callback refreshes the leaderboard with the same level once the player logs in
			// to Facebook.
			_LeaderboardUI.ShowForLevel(levelDescription.UniqueLevelName, UserLoggedInToFaceBook);
		}
	}

	private void UserLoggedInToFaceBook()
	{
		_LeaderboardUI.ShowForLevel(_levelNode.UniqueLevelName);
	}

	/// <summary>
	/// Event handler for when play button is pressed.
	/// </summary>
	private void PlayButtonPressed()
	{
		// With zero lives the play action is not set, so the level is not started and the purchase
		// popup opens instead.
		if(PlayerData.Instance.NumberOfLives == 0)
		{
			BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), delegate
			{
				PlayerData.Instance.RefillLives();
			});

			return;
		}
		
		// The play action runs as the close callback, so the level starts only after the popup has
		// closed.
		WindowCloseCallback = _playLevelAction;
		SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_PLAY);
		UIWindow<MapLevelPortraitPopup>.CloseUIWindow();
	}
	
	public void Close()
	{
		transform.position = new Vector3(transform.position.x, transform.position.y, 0);
		UIWindow<MapLevelPortraitPopup>.CloseUIWindow();
		MapArea.Instance.ClearHighlights();
	}

	#endregion
}
