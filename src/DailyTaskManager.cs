using System;
using UnityEngine;

/// <summary>
/// Things the map does by itself at most once per interval for a signed-in player: open the
/// message inbox when messages wait, otherwise open the friend selector to ask friends for
/// currency. The intervals and the first level for each come from the inbox and selector
/// managers' tweak settings.
/// </summary>
[Dependency(typeof(MultiFriendSelectorManager))]
public class DailyTaskManager : DependableSingleton<DailyTaskManager>
{
	private const string MFS_LOCATION = "map_daily_task";

	protected override void Awake()
	{
		base.Awake();
		Ready();
	}

	/// <summary>
	/// Starts at most one task. Returns true when one was started; onDone then runs once its window
	/// has closed. Returns false (and never calls onDone) when there was nothing to do.
	/// </summary>
	public bool PerformMapDailyTasks(Action onDone)
	{
		if (SingletonBehaviour<LoginManager>.Instance == null || !SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
		{
			return false;
		}

		int levelNumber = SingletonBehaviour<PlayerData>.Instance.HighestCompletedMainPathLevelIndex + 1;

		MessageInboxManager inbox = SingletonBehaviour<MessageInboxManager>.Instance;
		if (inbox != null && !inbox.InboxViewedThisSession && inbox.NumberOfMessages > 0 &&
			levelNumber >= inbox.LevelToStartShowing && DateTime.Now > inbox.NextMessageInboxAutoShow)
		{
			inbox.ResetMessageInboxAutoShow();
			MessageInboxUI.Open(onDone);
			return true;
		}

		MultiFriendSelectorManager selector = SingletonBehaviour<MultiFriendSelectorManager>.Instance;
		if (selector != null && levelNumber >= selector.LevelToStartShowing && DateTime.Now > selector.NextMultiFriendSelectorAutoShow)
		{
			selector.ResetMultiFriendSelectorAutoShow();
			MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_CURRENCY, MFS_LOCATION, onDone);
			return true;
		}

		return false;
	}
}
