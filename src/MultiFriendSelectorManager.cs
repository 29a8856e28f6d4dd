/*
 * Serves multi-friend selector settings and a saved next auto-show time. Awake creates the
 * settings and copies the levels-between value into a field that LevelsBetweenAutoShow can
 * overwrite at runtime without touching the settings. The other properties read the settings
 * directly. RegisterSaveSlots must run before the saved time is read; its default of the
 * registration time makes the first auto-show due at once.
 */
using System;

using UnityEngine;
using Saving;

public class MultiFriendSelectorManager : DependableSingleton<MultiFriendSelectorManager>, IRegistersSaveSlots
{
	private const string NEXT_MULTI_FRIEND_SELECTOR_AUTO_SHOW = "PlayerData.NextMultiFriendSelectorAutoShow";
	private static DateTimeSaveable _nextMultiFriendSelectorAutoShow;
	private int _levelsBetweenFriendSelectorAutoShow;
	private MultiFriendSelectorSettings _settings;

	protected override void Awake()
	{
		base.Awake();
		_settings = new MultiFriendSelectorSettings();
		// Copied once, so a later change to the settings does not reach this field after Awake.
		_levelsBetweenFriendSelectorAutoShow = _settings.LevelsBetweenFriendSelectorAutoShow;

		// Ready is called after the settings exist, so properties that read _settings can be used
		// from that point.
		Ready();
	}

	public int MultiFriendSelectorSelectCount
	{
		get
		{
			return _settings.SelectMultipleCount;
		}
	}

	public int LevelsBetweenAutoShow
	{
		get
		{
			return _levelsBetweenFriendSelectorAutoShow;
		}
		set
		{
			_levelsBetweenFriendSelectorAutoShow = value;
		}
	}

	public int LevelToStartShowing
	{
		get
		{
			return _settings.LevelToStartShowing;
		}
	}

	public static void RegisterSaveSlots()
	{
		_nextMultiFriendSelectorAutoShow = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<DateTimeSaveable>(NEXT_MULTI_FRIEND_SELECTOR_AUTO_SHOW, new DateTimeSaveable(System.DateTime.Now));		
	}

	public DateTime NextMultiFriendSelectorAutoShow
	{
		get
		{
			return (DateTime)_nextMultiFriendSelectorAutoShow.Value;
		}
	}

	public void ResetMultiFriendSelectorAutoShow()
	{
		// Using the listed value of 1440, the next auto-show falls 24 hours from now. The Commit
		// makes the new time persist immediately.
		_nextMultiFriendSelectorAutoShow.Value = System.DateTime.Now.AddMinutes(_settings.TimeBetweenMobileAutoShow);
		SingletonBehaviour<SaveManager>.Instance.Commit();
	}

	public DateTimeSaveable NextMultiFriendSelectorAutoShowTime
	{
		get
		{
			return _nextMultiFriendSelectorAutoShow;
		}
	}

	public int PlayingFriendsLowerThreshold
	{
		get
		{
			return _settings.PlayingFriendsLowerThreshold;
		}
	}

	public int PlayingFriendsUpperThreshold
	{
		get
		{
			return _settings.PlayingFriendsUpperThreshold;
		}
	}
}

/// <summary>
/// Tunable values registered through TweakAutoRegister under "Settings" and "MultiFriendSelector".
/// </summary>
public class MultiFriendSelectorSettings
{
	public TweakAutoRegister _tweakAutoRegister;

	public MultiFriendSelectorSettings()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "MultiFriendSelector");
	}

	[InspectorValue("LevelsBetweenFriendSelectorAutoShow", "The amount of levels between the Multi Friend Selector automatically showing to the user.", "0")]
	public int LevelsBetweenFriendSelectorAutoShow{ get; set; }

	[InspectorValue("SelectMultipleCount", "The amount of friends to select when selecting multiple.", "50")]
	public int SelectMultipleCount{ get; set; }

	[InspectorValue("LevelToStartShowing", "The level to start showing the Multi Friend Selector to the user", "5")]
	public int LevelToStartShowing{ get; set; }

	[InspectorValue("TimeBetweenCanvasAutoShow", "The amount of time between the Multi Friend Selector automatically showing on Canvas to the user.", "300")]
	public int TimeBetweenCanvasAutoShow{ get; set; }

	[InspectorValue("TimeBetweenMobileAutoShow", "The amount of time between the Multi Friend Selector automatically showing on Mobile to the user.", "1440")]
	public int TimeBetweenMobileAutoShow{ get; set; }

	[InspectorValue("PlayingFriendsLowerThreshold", "The lower threshold for the Multi Friend Selector to handle the smart tabs", "20")]
	public int PlayingFriendsLowerThreshold{ get; set; }

	[InspectorValue("PlayingFriendsUpperThreshold", "The upper threshold for the Multi Friend Selector to handle the smart tabs", "40")]
	public int PlayingFriendsUpperThreshold{ get; set; }
}
