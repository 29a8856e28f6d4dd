/*
 * Leaderboard that shows a pruned slice of scores: the top few ranks plus a window around the
 * player, padded with blank rows to a minimum count. When scores arrive, it clears old rows,
 * merges the player's locally saved score in at its rank if that beats the server one, picks
 * indices and instantiates entry rows. It also tracks which shown friends can still be sent a
 * gift, so a gift-all button can send to all of them and hide each as the send result reports it.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Facebook;

using MiniJSON;

using P31.ChallengeDuels;
using UnityEngine;

public class DynamicLeaderboardUI : LeaderboardUI
{
	public LeaderboardEntryUI				_EntryPrefab;
	public UIGrid							_Grid;
	public GameObject						_GiftAllButton;
	public GameObject						_LoadingPanel;
	public int								_NumberOfTopPositionsToShow = 3;
	public int								_NumberOfPositionsAroundMe = 3;
	[SerializeField] private SpinnerUI		_spinner;

	private List<LeaderboardEntryUI>		_entriesThatCanBeSentBeans = new List<LeaderboardEntryUI>();
	
	protected override void Awake()
	{
		base.Awake();
		
		// An odd window keeps the player centred, with equal rows above and below; 4 becomes 5,
		// giving 2 on each side.
		if (_NumberOfPositionsAroundMe % 2 == 0)
		{
			_NumberOfPositionsAroundMe++;
		}
		
		UIEventListener.Get(_GiftAllButton).onClick += GiftAllButtonClicked;
		_GiftAllButton.SetActive(false);
	}
	
	/// <summary>
	/// With the defaults of 3 top ranks and 3 around the player, this is 6 rows.
	/// </summary>
	private int MinVisiblePositions
	{
		get { return _NumberOfTopPositionsToShow + _NumberOfPositionsAroundMe; }
	}
	
	protected override void ShowCachedHighScores(string levelName)
	{
		base.ShowCachedHighScores(levelName);

		if (_spinner != null)
		{
			_spinner.StartSpinning();
		}
	}
	
	protected override void LeaderboardCompleteCallback(List<Score> scores)
	{
		if (_spinner != null)
		{
			_spinner.StopSpinning();
		}
		
		// Old rows and gift targets are cleared first, so the gift-all check below counts only
		// entries built from this result.
		ResetLeaderboard();
		
		base.LeaderboardCompleteCallback(scores);
		
		if (IsMultiGiftAvailable())
		{
			_GiftAllButton.gameObject.SetActive(true);
		}
	}
	
	protected override void UpdateLeaderboardUI(List<Score> scores)
	{
		// Unity's overloaded equality makes this catch a destroyed component when the callback
		// arrives late.
		if (this == null || this.gameObject == null)
		{
			return;
		}
		
		_notLoggedInLabel.gameObject.SetActive(false);
		_offlineLabel.gameObject.SetActive(false);
		
		gameObject.SetActive(true);
		
		// Insert myself into the leaderboard at my actual rank (unless there's a backend server score that is higher).
		// Note that a user may have never had his score saved to the server, which is why we do this.
		string myFacebookUserID					= SingletonBehaviour<PlayerData>.Instance.FacebookUserId;
		var myBackendScore						= scores.FirstOrDefault(score=>score.FacebookID == myFacebookUserID);
		if (SingletonBehaviour<PlayerData>.Instance.LevelScores.ContainsKey(_levelId))
		{
			int my_value						= SingletonBehaviour<PlayerData>.Instance.LevelScores[_levelId];
			if (myBackendScore == null || myBackendScore.Value < my_value)
			{
				// Create a fake local score for me
				var newMyScore					= new Score(myFacebookUserID, my_value);

				// Delete my bogus backend score, if it exists
				if (myBackendScore != null)
				{
					scores.Remove(myBackendScore);
				}

				// Insert my local score into the scores list
				var myScoreIndex				= scores.FindIndex(score => score.Value <= newMyScore.Value);
				if (myScoreIndex == -1)
				{
					scores.Add(newMyScore);
				}
				else
				{
					scores.Insert(myScoreIndex, newMyScore);
				}

				myBackendScore					= newMyScore;
			}
		}		
		
		var indecesToShow						= new List<int>(MinVisiblePositions);
		
		// Fewer than 6 scores shows them all; otherwise, with 3 top and 3 around, a player absent
		// or below index 5 gets indices 0 to 5, since the top rows and the window would overlap.
		if (scores.Count < MinVisiblePositions)
		{
			// Just show all the scores
			indecesToShow.AddRange(scores.Select<Score, int>((score, index) => index));
		}
		else if (myBackendScore == null || scores.IndexOf(myBackendScore) < MinVisiblePositions - _NumberOfPositionsAroundMe / 2)
		{
			// The leaderboard is all filled up with people ranked above me
			for (int i=0; i<MinVisiblePositions; i++)
			{
				indecesToShow.Add(i);
			}
		}
		else
		{
			// The list is big enough that we should do fancy pruning 
			int startingIdx						= 0;
			for (; startingIdx < _NumberOfTopPositionsToShow; startingIdx++)
			{
				indecesToShow.Add(startingIdx);
			}
			
			int myIdx							= scores.IndexOf(myBackendScore);
			int numScoresAfterMe				= scores.Count - 1 - myIdx;
			int endingIdx;
			// Centres the window when at least one row follows: a player at 10 of 20 shows 9 to
			// 11, but one at 19 of 20 has no row after, so 17 to 19 is shown instead.
			if (numScoresAfterMe >= _NumberOfPositionsAroundMe / 2)
			{
				startingIdx						= myIdx - _NumberOfPositionsAroundMe / 2;
				endingIdx						= myIdx + _NumberOfPositionsAroundMe / 2;
			}
			else
			{
				startingIdx						= scores.Count - _NumberOfPositionsAroundMe;
				endingIdx						= scores.Count - 1;
			}
			
			for (; startingIdx <= endingIdx; startingIdx++)
			{
				indecesToShow.Add(startingIdx);
			}
		}
		
		var scoresToShow						= new List<Score>(indecesToShow.Count);
		scoresToShow.AddRange(indecesToShow.Select<int, Score>(indexToAdd => scores[indexToAdd]));

		AddScores(scoresToShow, indecesToShow);
	}

	private void AddScores(List<Score> scoresToShow, List<int> scoreIndeces)
	{
		// Repopulate with new scores
		if (scoresToShow.Count > 0)
		{
			_EntryPrefab.gameObject.SetActive(true);
		}
		_LoadingPanel.SetActive(false);

		// At least the minimum number of rows is built, with blanks past the available scores;
		// rank comes from the original index, so a pruned row at index 9 still shows rank 10.
		for (int i = 0; i < Mathf.Max(scoresToShow.Count, MinVisiblePositions); i++)
		{
			LeaderboardEntryUI entry = (LeaderboardEntryUI)Instantiate(_EntryPrefab);
			entry.gameObject.name += i;

			entry.transform.SetParentMaintainingTransform(_Grid.transform);
			if (i < scoresToShow.Count)
			{
				Score score				= scoresToShow[i];
				int rank				= scoreIndeces[i] + 1;
				bool isMe				= (score.FacebookID == SingletonBehaviour<PlayerData>.Instance.FacebookUserId);
				
				string userName			= isMe
										? SingletonBehaviour<PlayerData>.Instance.PlayerName
										: (SingletonBehaviour<DataCacheManager>.Instance.FriendData.ContainsKey(score.FacebookID) 
											? SingletonBehaviour<DataCacheManager>.Instance.FriendData[score.FacebookID].Name
											: "?");

				entry.SetupWithData(rank, score.Value, userName, score.FacebookID, isMe, () => OnGiftSent(entry));
				// Only other players whose gift timestamp allows it become gift-all targets;
				// OnGiftSent removes them after an individual gift.
				if (!isMe && SingletonBehaviour<PlayerData>.Instance.LastCurrencySendTimeStamps.ShowJellyBeenForUser(score.FacebookID))
				{
					_entriesThatCanBeSentBeans.Add(entry);
				}
			}
			else
			{
				entry.SetupBlank();
			}
			entry.gameObject.SetActive(true);
			children.Add(entry.gameObject);
		}

		_EntryPrefab.gameObject.SetActive(false);

		_Grid.repositionNow = true;	
	}
	
	protected override void NotLoggedIn()
	{
		base.NotLoggedIn();
		
		// Just show offline message
		_EntryPrefab.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Only hides the template when no cached scores exist; with cached scores, this override adds
	/// nothing to the base handling.
	/// </summary>
	protected override void LeaderboardFailedCallback(ServiceReturnError error)
	{
		base.LeaderboardFailedCallback(error);
		
		if (this == null || this.gameObject == null)
		{
			return;
		}
		
		// Try to load offline highscores from cache
		var cachedHighscores					= ScoreUtils.GetOfflineLeaderboard(_levelId);
		
		// no cached highscores, show empty list
		if (cachedHighscores == null)
		{
			_EntryPrefab.gameObject.SetActive(false);
		}
	}
	
	public void ShowEmptyLeaderboard()
	{
		for (int i = 0; i < MinVisiblePositions; i++)
		{
			LeaderboardEntryUI entry = (LeaderboardEntryUI)Instantiate(_EntryPrefab);
			entry.gameObject.name += i;

			entry.transform.SetParentMaintainingTransform(_Grid.transform);
			entry.SetupBlank();
			entry.gameObject.SetActive(true);
			children.Add(entry.gameObject);
		}
		
		_EntryPrefab.gameObject.SetActive(false);
		
		_GiftAllButton.gameObject.SetActive(false);

		_Grid.repositionNow = true;
	}
	
	public override void ResetLeaderboard()
	{
		_GiftAllButton.SetActive(false);
		children.ForEach(child =>  child.SetActive(false)); // Hack to get around the fact that Destroy normally only happens at the end of the frame.
		children.ForEach(child => Destroy(child));
		children.Clear();
		
		// Replaced rather than cleared; the rows it referenced were just destroyed.
		_entriesThatCanBeSentBeans = new List<LeaderboardEntryUI>();
	}

	protected override void AttemptFacebookLogin(GameObject go)
	{
		base.AttemptFacebookLogin(go);
		
		_LoadingPanel.SetActive(true);
		if (_spinner != null)
		{
			_spinner.StartSpinning();
		}
	}
	
	private bool IsMultiGiftAvailable()
	{
		return SingletonBehaviour<BackendServices>.Instance.IsLoggedIn && _entriesThatCanBeSentBeans.Count > 0 && children.Count > 0;
	}
	
	private void OnGiftSent(LeaderboardEntryUI entry)
	{
		if (_entriesThatCanBeSentBeans.Contains(entry))
		{
			_entriesThatCanBeSentBeans.Remove(entry);
			_GiftAllButton.gameObject.SetActive(_entriesThatCanBeSentBeans.Count > 0);
		}
	}
	
	public void GiftAllButtonClicked(GameObject go)
	{
		List<string> friendsEnabled					= new List<string>();
		
		foreach (LeaderboardEntryUI entry in _entriesThatCanBeSentBeans)
		{
			friendsEnabled.Add(entry._facebookId);
		}
		
		FacebookUtils.SendCurrencyToFriends(friendsEnabled.ToArray(), false, "leaderboard", OnGiftPopUpClosed);
		// Hidden while the dialog is open; OnGiftPopUpClosed shows it again on cancel or error.
		_GiftAllButton.gameObject.SetActive(false);
	}
	
	private void OnGiftPopUpClosed(FBResult result)
	{		
		// The dialog result is JSON; a request key means gifts went out, and the recipients listed
		// under "to" are removed from the targets and have their gift buttons hidden.
		var dict									= (Dictionary<string, object>)Json.Deserialize(result.Text);

		bool cancelled								= (dict.ContainsKey("cancelled") && (bool)dict["cancelled"]);
		bool error									= dict.ContainsKey("error_code");
		
		if (dict.ContainsKey("request"))
		{
			var jsonResults							= (System.Collections.IList)dict["to"];
			foreach (string id in jsonResults)
			{
				foreach (LeaderboardEntryUI entry in _entriesThatCanBeSentBeans)
				{
					if (entry._facebookId == id)
					{
						// The break leaves the loop right after the removal, before the enumerator
						// moves on.
						_entriesThatCanBeSentBeans.Remove(entry);
						entry.HideGiftButton();
						break;
					}
				}
			}
		}
		
		if (cancelled || error)
		{
			// Didn't send any gifts, put back the button
			_GiftAllButton.gameObject.SetActive(true);
		}
	}
}
