/*
 * Shows a popup for one level over its map node and starts that level from the play button. Setup
 * must run first: it stores the launch callback and moves the popup over the node. For plain
 * levels it also fills in the mode title and the leaderboard. Awake wires the play handler, which
 * offers a life purchase when lives are zero and otherwise runs the callback and hides the popup.
 */
using System;

using UnityEngine;

public class MapLevelLandscapePopup : SingletonBehaviour<MapLevelLandscapePopup>
{
    public UIEventListener _PlayButton;
    public LeaderboardUI _LeaderboardUI;
    public UILabel _GameModeLabel;
    public BoxCollider _Bounds;

    private LevelNode _levelNode = default(LevelNode);

    /// <summary>
    /// Starts as a no-op, so a press before Setup launches nothing.
    /// </summary>
    private Action _playLevelAction = () => { }; 

    public Bounds VisibleBounds
    {
        get { return _Bounds.bounds; }
    }

    protected override void Awake()
    {
        _PlayButton.onClick += delegate
        {
            this.PlayButtonPressed();
        };

        base.Awake();
    }

    public void Setup(string levelId, Action playLevelAction, GameObject targetGameObject)
    {
        _playLevelAction = playLevelAction;

        //set up self so that it is above the level node
        Vector3 forwardPosition = targetGameObject.transform.position;
        // Keeps the popup's own depth, so only x and y follow the node.
        forwardPosition.z = this.transform.position.z;
        this.transform.position = forwardPosition;

        _levelNode = LevelDescriptionUtils.ConstructCorrectLevelDescription(levelId);
        if(_levelNode.NodeType == LevelNode.LevelNodeType.LEVEL)
        {
            LevelDescription levelDescription = (LevelDescription)_levelNode;
            // A boss battle replaces the mode name, giving GAME_MODE_TITLE_BOSS; otherwise a mode
            // named Score gives GAME_MODE_TITLE_SCORE.
            string gameModeStringKey = (levelDescription.IsBossBattle ? "BOSS" : levelDescription.LevelMode.ToString().ToUpper());
            _GameModeLabel.locaKey = "GAME_MODE_TITLE_" + gameModeStringKey;

            // The callback reloads the leaderboard once the user logs in to Facebook.
            _LeaderboardUI.ShowForLevel(_levelNode.UniqueLevelName, UserLoggedInToFacebook);
        }

    }

    private void PlayButtonPressed()
    {
        // show buy life UI if we're out of lives
        if (SingletonBehaviour<PlayerData>.Instance.NumberOfLives == 0)
        {
            BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(),
                () => SingletonBehaviour<PlayerData>.Instance.RefillLives());
        }
        else
        {
            _playLevelAction();
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_PLAY);
            // Only reached with lives left, so the popup stays open while the purchase UI shows.
            this.Show(false);
        }
    }

    private void UserLoggedInToFacebook()
    {
        _LeaderboardUI.ShowForLevel(_levelNode.UniqueLevelName);
    }

    public void Show(bool show)
    {
        this.gameObject.SetActive(show);
    }

}
