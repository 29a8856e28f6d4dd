/*
 * Shows the end-of-level results window: stars, a score that counts up, the level title, a
 * leaderboard and, when a Moshling was rewarded, a second reward screen. SetupAndOpen opens it on
 * the game window stack. It runs Setup before opening and PostOpenAction afterwards, which starts
 * the star fly-in, the score tween and the intro animation. Each star landing plays a sound and a
 * reused particle burst. Continue shows any Moshling reward first and calls the continue callback
 * only on the next press. Retry closes the window with the retry callback, or offers lives for
 * sale.
 */
using Match3;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ScenePrefab]
[RequireComponent(typeof(Animation))]
public class LevelResultsUI : UIWindow<LevelResultsUI>
{
	public UIEventListener _ContinueButton;

	public UIEventListener _RetryButton;

	public List<UISprite> _FullStars = new List<UISprite>();

	public List<UISprite> _EmptyStars = new List<UISprite>();

	public UILabel _LevelTitle;

	public LeaderboardUI _LeaderboardUIPrefab;

	public GameObject _leaderboardAnchor;

	public UILabel _Message;

	public UILabel _Score;

	public Animation _StarsFlyInAnimation;

	public StarsFlyInContainer _StarsFlyInContainer;

	public ParticleSystem _StarImpactParticlesPrefab;

	public float[] _StarImpactTimes = new float[4];

	public UITexture _MoshlingTexture;

	public ParticleSystem _BubbleParticles;

	public UILabel _MoshlingName;

	/// <summary>
	/// One particle system per full star, built once in Awake at the matching empty star's position
	/// and reused on every opening.
	/// </summary>
	private ParticleSystem[] _starImpactParticles;

	private LeaderboardUI _leaderboardUI;

	private LevelNode _levelNode;

	private System.Action _retryCallback;

	private System.Action _continueCallback;

	private int _baseScore;

	private int _stars;

	private int _scoreCounter;

	/// <summary>
	/// False until the Moshling reward screen has been shown in this opening. Continue uses it so
	/// the first press shows the reward and the second continues.
	/// </summary>
	private bool _hasDisplayedScore;

	/// <summary>
	/// PostOpenAction's tween sets this property by its name, so renaming it stops the count-up.
	/// Each set writes the new value to the score label.
	/// </summary>
	public int ScoreCounter
	{
		get
		{
			return _scoreCounter;
		}
		set
		{
			_scoreCounter = value;
			_Score.FormatFromLocaKey(_scoreCounter);
		}
	}

	protected override void Awake()
	{
		CloseSound = SoundManager.SoundType.UI_SELECT;
		_ContinueButton.onClick += delegate
		{
			Continue();
		};
		_RetryButton.onClick += delegate
		{
			Retry();
		};
		_leaderboardUI = (LeaderboardUI)UnityEngine.Object.Instantiate(_LeaderboardUIPrefab);
		// The leaderboard goes under the anchor when one is set, otherwise under this window.
		GameObject obj = (_leaderboardAnchor == null) ? base.gameObject : _leaderboardAnchor;
		TransformExtensions.SetParentMaintainingTransform(_leaderboardUI.transform, obj.transform);
		if (_StarImpactParticlesPrefab != null)
		{
			_starImpactParticles = new ParticleSystem[_FullStars.Count];
			for (int i = 0; i < _FullStars.Count; i++)
			{
				_starImpactParticles[i] = (ParticleSystem)UnityEngine.Object.Instantiate(_StarImpactParticlesPrefab);
				TransformExtensions.SetParentMaintainingTransform(_starImpactParticles[i].transform, base.transform);
				Vector3 position = _EmptyStars[i].transform.position;
				// Only x and y follow the star; each particle system keeps its own z.
				position.z = _starImpactParticles[i].transform.position.z;
				_starImpactParticles[i].transform.position = position;
				_starImpactParticles[i].gameObject.SetActive(value: false);
			}
		}
		base.Awake();
	}

	public static void SetupAndOpen(string levelId, int score, int stars, int previousStars, System.Action continueCallback, System.Action retryCallback, System.Action returnToMapCallback, System.Action closeAction)
	{
		UIWindow<LevelResultsUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object levelResultsUI)
		{
			((LevelResultsUI)levelResultsUI).Setup(levelId, score, stars, previousStars, continueCallback, retryCallback, returnToMapCallback, closeAction);
		}, delegate(object levelResultsUI)
		{
			((LevelResultsUI)levelResultsUI).PostOpenAction();
		}, delegate
		{
		});
	}

	private void Setup(string levelId, int score, int stars, int previousStars, System.Action continueCallback, System.Action retryCallback, System.Action returnToMapCallback, System.Action closeAction)
	{
		_levelNode = LevelDescriptionUtils.ConstructCorrectLevelDescription(levelId);
		_hasDisplayedScore = false;
		_baseScore = score;
		_stars = stars;
		_StarsFlyInContainer.Setup(_stars, StarFlyInCompleted);
		_continueCallback = continueCallback;
		_retryCallback = retryCallback;
		if (_Message != null)
		{
			_Message.locaKey = "LEVEL_RESULTS_UI_COMPLETED";
		}
		// The score label starts at 0, and PostOpenAction tweens it up to _baseScore over 2
		// seconds.
		ScoreCounter = 0;
		for (int i = 0; i < _FullStars.Count; i++)
		{
			// Example: with three full stars and stars = 2, indices 0 and 1 are shown and index 2
			// is hidden.
			_FullStars[i].gameObject.SetActive(i < _stars);
		}
		// Title and leaderboard are set only for level nodes. For other node types they keep
		// whatever they last showed.
		if (_levelNode.NodeType == LevelNode.LevelNodeType.LEVEL)
		{
			_LevelTitle.FormatFromLocaKey(_levelNode.DisplayLevelName);
			_leaderboardUI.ShowForLevel(_levelNode.UniqueLevelName, UserLoggedInToFaceBook);
		}
	}

	private bool HasMoshlingBeenRewarded
	{
		get
		{
			Moshling moshlingReward = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetMoshlingReward();
			// True only when the board has a reward Moshling and either its level counts as
			// completed or the cheat flag forces it.
			return moshlingReward != null && (SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(moshlingReward.AssetName) || Cheats.AlwaysShowMoshlingReward);
		}
	}

	private void ShowMoshlingReward()
	{
		Moshling moshlingReward = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetMoshlingReward();
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.RESCUED);
		_StarsFlyInAnimation.Play("StarFlyOut");
		_LevelTitle.locaKey = "5_LIVES_FOR_CONNECTING_TITLE";
		// The asset key joins the bundle name and texture path with a colon. For an asset named X
		// that gives Moshling_X:Textures/Moshlings/X. A missing texture throws rather than showing
		// an empty image.
		string texturePath = $"Textures/Moshlings/{moshlingReward.AssetName}";
		string bundleName = $"Moshling_{moshlingReward.AssetName}";
		Texture mainTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>($"{bundleName}:{texturePath}");
		if (!(bool)mainTexture)
		{
			throw new Exception("Moshling Texture Not Loaded");
		}
		_MoshlingTexture.mainTexture = mainTexture;
		_MoshlingName.FormatFromLocaKey(moshlingReward.DisplayName);
		// Clip names are built from the orientation, for example LevelResultsPortraitTransition in
		// portrait.
		GetComponent<Animation>().Play($"LevelResults{GetOrientationName()}Transition");
	}

	private string GetOrientationName()
	{
		return SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT ? "Portrait" : "Landscape";
	}

	private void UserLoggedInToFaceBook()
	{
		_leaderboardUI.ShowForLevel(_levelNode.UniqueLevelName);
	}

	private void PostOpenAction()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_LEVELCOMPLETE);
		// With zero stars the fly-in clip is not played at all.
		if (_stars > 0)
		{
			_StarsFlyInAnimation.Play("StarFlyIn");
		}
		Go.to(this, 2f, new GoTweenConfig().intProp("ScoreCounter", _baseScore));
		GetComponent<Animation>().Play($"LevelResults{GetOrientationName()}Intro");
	}

	private void StarFlyInCompleted(int starIndex)
	{
		SoundManager.SoundType soundType = SoundManager.SoundType.NONE;
		// Indices above 2 keep NONE, so no star sound plays, but the particle step below still
		// runs.
		switch (starIndex)
		{
		case 0:
			soundType = SoundManager.SoundType.LEVEL_COMPLETE_UI_STAR1;
			break;
		case 1:
			soundType = SoundManager.SoundType.LEVEL_COMPLETE_UI_STAR2;
			break;
		case 2:
			soundType = SoundManager.SoundType.LEVEL_COMPLETE_UI_STAR3;
			break;
		}
		SingletonBehaviour<SoundManager>.Instance.PlaySound(soundType);
		if (_starImpactParticles == null)
		{
			return;
		}
		_starImpactParticles[starIndex].gameObject.SetActive(value: true);
		_starImpactParticles[starIndex].Play();
		// Stopped and hidden after one startLifetime so the same system can play again on the next
		// opening.
		StartCoroutine(WaitAndDisposeOfParticleSystem(_starImpactParticles[starIndex].startLifetime, _starImpactParticles[starIndex]));
	}

	private IEnumerator WaitAndDisposeOfParticleSystem(float waitTime, ParticleSystem particles)
	{
		yield return new WaitForSeconds(waitTime);
		particles.Stop(true);
		particles.gameObject.SetActive(value: false);
	}

	private void Continue()
	{
		SingletonBehaviour<Match3.BoostManager>.Instance.DeactivateAllInGameBoosts();
		// Continue turns the window's transition off, while Retry turns it on before closing.
		UseTransition(false);
		if (HasMoshlingBeenRewarded)
		{
			if (_hasDisplayedScore)
			{
				_continueCallback();
			}
			else
			{
				_hasDisplayedScore = true;
				ShowMoshlingReward();
			}
		}
		else
		{
			_continueCallback();
		}
	}

	private void Retry()
	{
		if (SingletonBehaviour<PlayerData>.Instance.NumberOfLives > 0)
		{
			// The retry callback becomes the window's close callback instead of being called here.
			WindowCloseCallback = _retryCallback;
			UseTransition(true);
			UIWindow<LevelResultsUI>.CloseUIWindow();
		}
		else
		{
			// With no lives left the window stays open and a life purchase opens, and its callback
			// refills lives so Retry can be pressed again.
			BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), delegate
			{
				SingletonBehaviour<PlayerData>.Instance.RefillLives();
			});
		}
	}

	public override void AndroidBackButtonPressed()
	{
		// Back acts as Continue, including showing the Moshling reward first.
		Continue();
	}

	private void MoshlingRewardAnimation__Completed()
	{
	}

	private void MoshlingRewardAnimation__TriggerBubbleParticles()
	{
		_BubbleParticles.Play();
	}
}
