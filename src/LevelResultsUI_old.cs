/*
 * Shows the level-complete results window: the score, the earned stars with fly-in sounds and
 * impact particles, the level title and a leaderboard, plus buttons to continue or retry.
 * SetupAndOpen opens the window on the game window stack, calls Setup to fill it before it
 * appears, and calls PostOpenAction afterwards to start the star animation. StarsFlyInContainer
 * calls StarFlyInCompleted back with a star index, and that method plays the matching sound and
 * particles. The stored callbacks go back to the caller either directly, as in Continue, or as the
 * window's close callback, as in Retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Match3;
using UnityEngine;

[ScenePrefab]
public class LevelResultsUI_old : UIWindow<LevelResultsUI_old>
{
    [SerializeField] private UIEventListener _ContinueButton;
    [SerializeField] private UIEventListener _RetryButton;

    [SerializeField] private UILabel         _LevelTitle;
    [SerializeField] private UILabel         _Message;
    [SerializeField] private UILabel         _Score;

    public  LeaderboardUI         _LeaderboardUIPrefab;
    public  Animation             _StarsFlyInAnimation;
    public  List<UISprite>        _FullStars = new List<UISprite>();
    public  List<UISprite>        _EmptyStars = new List<UISprite>();
    public  StarsFlyInContainer   _StarsFlyInContainer;
    public  float[]               _StarImpactTimes = new float[4];
    public  ParticleSystem        _StarImpactParticlesPrefab;
    public  float                 _DelayAfterImpactToShowTrails = 0.25f;

    private int                   _baseScore;
    private int                   _stars;
    private LeaderboardUI         _leaderboardUI;
    private ParticleSystem[]      _starImpactParticles;
    private Action                _returnToMapCallback;
    private Action                _retryCallback;
    private Action                _continueCallback;
    private Action                _closeAction;
    private LevelNode             _levelNode;

    [SerializeField] private GameObject _leaderboardAnchor;

    protected override void Awake()
    {
        CloseSound = SoundManager.SoundType.UI_SELECT;

        _ContinueButton.onClick += (go) => Continue();
        _RetryButton.onClick += (go) => Retry();

        // The leaderboard is created once per window instance and parented under
        // _leaderboardAnchor when one is set, otherwise under this window;
        // SetParentMaintainingTransform keeps its world placement.
        _leaderboardUI = Instantiate(_LeaderboardUIPrefab) as LeaderboardUI;
        var anchor = this.gameObject;
        if (_leaderboardAnchor != null)
        {
            anchor = _leaderboardAnchor;
        }
        _leaderboardUI.transform.SetParentMaintainingTransform(anchor.transform);        

        if (_StarImpactParticlesPrefab != null)
        {
            // There is one impact particle system per full star, indexed like _FullStars so
            // StarFlyInCompleted can use the star index directly; _EmptyStars needs at least as
            // many entries as _FullStars.
            _starImpactParticles = new ParticleSystem[_FullStars.Count];
            for (int i = 0; i < _FullStars.Count; ++i)
            {
                _starImpactParticles[i] = Instantiate<ParticleSystem>(_StarImpactParticlesPrefab);
                _starImpactParticles[i].transform.SetParentMaintainingTransform(this.transform);
                Vector3 pos = _EmptyStars[i].transform.position;
                // Takes the empty star's x and y but keeps the particle prefab's own z depth.
                pos.z = _starImpactParticles[i].transform.position.z;
                _starImpactParticles[i].transform.position = pos;
                // Stays inactive until its star lands; WaitAndDisposeOfParticleSystem deactivates
                // it again afterwards.
                _starImpactParticles[i].gameObject.SetActive(false);
            }
        }

        base.Awake();
    }

    public static void SetupAndOpen(String levelId, Int32 score, Int32 stars, Int32 previousStars, Action continueCallback, Action retryCallback, Action returnToMapCallback, Action closeAction)
    {
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, levelResultsUI =>
        {
            (levelResultsUI as LevelResultsUI_old).Setup(levelId, score, stars, previousStars, continueCallback, retryCallback, returnToMapCallback, closeAction);
        }, levelResultsUI =>
        {
            (levelResultsUI as LevelResultsUI_old).PostOpenAction();
        }, () =>
        {
        });
    }

    private void Setup(String levelId, Int32 score, Int32 stars, Int32 previousStars, Action continueCallback, Action retryCallback, Action returnToMapCallback, Action closeAction)
    {
        _levelNode = LevelDescriptionUtils.ConstructCorrectLevelDescription(levelId);

        _baseScore = score;

        _stars = stars;
        // The container gets the star count and calls StarFlyInCompleted with each star's index as
        // that star lands.
        _StarsFlyInContainer.Setup(_stars, StarFlyInCompleted);

        _continueCallback = continueCallback;
        _retryCallback = retryCallback;
        _returnToMapCallback = returnToMapCallback;
        _closeAction = closeAction;

        _Message.text = LocalisationController.Get("LEVEL_RESULTS_UI_COMPLETED");
        _Score.FormatFromLocaKey(score);

        for (Int32 i = 0; i < _FullStars.Count; ++i)
        {
            // Shows the first _stars full stars; for example, stars = 2 with three sprites
            // activates indices 0 and 1 and hides index 2.
            _FullStars[i].gameObject.SetActive(i < _stars);
        }

        // The title and leaderboard are filled only for LEVEL nodes; for other node types nothing
        // here changes the labels or the leaderboard.
        if (_levelNode.NodeType == LevelNode.LevelNodeType.LEVEL)
        {
            _LevelTitle.FormatFromLocaKey(_levelNode.DisplayLevelName);
            // When ShowForLevel invokes UserLoggedInToFaceBook, the same level's leaderboard is
            // requested again without a callback, so the refresh does not chain.
            _leaderboardUI.ShowForLevel(_levelNode.UniqueLevelName, UserLoggedInToFaceBook);
        }
    }

    private void UserLoggedInToFaceBook()
    {
        _leaderboardUI.ShowForLevel(_levelNode.UniqueLevelName);
    }

    private void ScoreModifierPopinCompleted()
    {
        _Score.FormatFromLocaKey(_baseScore);
    }

    private void PostOpenAction()
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_LEVELCOMPLETE);

        // The fly-in animation is skipped when no stars were earned.
        if (_stars > 0)
        {
            _StarsFlyInAnimation.Play("StarFlyIn_old");
        }
    }

    private void StarFlyInCompleted(int starIndex)
    {
        var star = SoundManager.SoundType.NONE;
        // Indices 0 to 2 pick the per-star sounds; any other index leaves NONE, which is still
        // passed to PlaySound.
        switch (starIndex)
        {
            case 0:
                star = SoundManager.SoundType.LEVEL_COMPLETE_UI_STAR1;
                break;
            case 1:
                star = SoundManager.SoundType.LEVEL_COMPLETE_UI_STAR2;
                break;
            case 2:
                star = SoundManager.SoundType.LEVEL_COMPLETE_UI_STAR3;
                break;
        }
        SingletonBehaviour<SoundManager>.Instance.PlaySound(star);

        if (_starImpactParticles != null)
        {
            _starImpactParticles[starIndex].gameObject.SetActive(true);
            _starImpactParticles[starIndex].Play();

            // The particle system is stopped and hidden after one startLifetime (for example, 1.5
            // seconds), so the same index can play again later.
            StartCoroutine(WaitAndDisposeOfParticleSystem(_starImpactParticles[starIndex].startLifetime, _starImpactParticles[starIndex]));
        }
    }

    private IEnumerator WaitAndDisposeOfParticleSystem(float waitTime, ParticleSystem particles)
    {
        yield return new WaitForSeconds(waitTime);
        // Stop(true) also stops child particle systems before the object is deactivated.
        particles.Stop(true);
        particles.gameObject.SetActive(false);
    }

    private void Continue()
    {
        // Boosts are turned off before control goes back to the caller; this method does not close
        // the window itself.
        SingletonBehaviour<BoostManager>.Instance.DeactivateAllInGameBoosts();

        UseTransition(false);

        _continueCallback();
    }

    private void ClosePopup()
    {
        // Assigning, not adding, replaces any earlier close callback, so only _closeAction runs
        // once the window has closed.
        WindowCloseCallback = _closeAction;

        UseTransition(true);

        CloseUIWindow();
    }

    private void ReturnToMap()
    {
        UseTransition(false);

        CloseUIWindow();

        // Unlike ClosePopup and Retry, this method calls the map callback straight after
        // CloseUIWindow rather than setting it as the close callback.
        _returnToMapCallback();
    }

    private void Retry()
    {
        // With no lives left the window stays open and offers a life purchase; the purchase
        // callback refills lives, and the player then presses Retry again to retry.
        if (SingletonBehaviour<PlayerData>.Instance.NumberOfLives > 0)
        {
            // The retry callback runs only once the window has finished closing.
            WindowCloseCallback = _retryCallback;

            UseTransition(true);

            CloseUIWindow();
        }
        else
        {
            BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), () =>
            {
                SingletonBehaviour<PlayerData>.Instance.RefillLives();
            });
        }
    }
}
