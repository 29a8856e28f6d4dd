using Match3;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collection screen singleton. It signals Ready only after the treehouse UI has initialised.
/// </summary>
public class MoshlingCollectionRoot : DependableSingleton<MoshlingCollectionRoot>
{
	public MoshlingTreehouseUI _MoshlingTreehouseUI;
	public GameObject _MoshlingBGRoot;
	public GameObject _MoshlingUIRoot;
	public Camera _Camera;
	public List<int> MoshlingCollectionSetsToShow;
	
	public bool Visible { get; private set; }

	protected override void Awake()
	{
		Visible = false;
		base.Awake();
		// Ready is deferred until the treehouse reports it is initialised; until then, the floor
		// and dragging setters do nothing.
		_MoshlingTreehouseUI.MoshlingTreehouseInitialised = MoshlingTreehouseReady;
	}
	
	private void MoshlingTreehouseReady()
	{
		// Starts hidden so the screen does not appear before something calls an Enable method.
		SetVisible(false);
		Ready();
	}
	
	public void EnableForMapView()
	{
		GA.SettingsGA.SetCustomArea("Moshling_Collection_Map");
		// Groups are refreshed before the mode and floor are set, so the floor selection sees the
		// current groups.
		MoshlingCollectionRoot.Instance._MoshlingTreehouseUI.RefreshMoshlingGroups();
		MoshlingCollectionRoot.Instance._MoshlingTreehouseUI.SetMoshlingCollectionMode(MoshlingTreehouseUI.Mode.NORMAL, null);
		MoshlingCollectionRoot.Instance.SetTreehouseFloor(0);
		MoshlingCollectionRoot.Instance.SetDraggingAllowed(true);
		MoshlingCollectionRoot.Instance.SetVisible(true);
		
		// TopBarWindow.Instance may be null if this is the ingame HUD
		if(TopBarWindow.Instance != null)
		{
			TopBarWindow.Instance.gameObject.SetActive(false);
		}
	}

	public void EnableForEndOfGameMoshlingWin(Moshling moshling)
	{
		if(TouchCancelingOverlay.Instance.IsOpen())
		{
			// This overlay is enabled for all browser apps (the popup for redirect asking "continue facebook? yes/no" as an example) 
			// and will block our moshling collection screen from being reachable if it is left open.
			//
			// The overlay window is set to close if the game re-draws after regaining focus (ex. after closing the browser window) 
			// but the window is setup to have a small timer before closing and which will never be called while we're in a browser
			// as the game cannot redraw when not visible.
			//
			// Platform-specific window, ignoring this edge case :)
			UIWindow<TouchCancelingOverlay>.CloseUIWindow();
		}
		
		GA.SettingsGA.SetCustomArea("Moshling_Collection_End_Of_Game");
		MoshlingCollectionRoot.Instance._MoshlingTreehouseUI.RefreshMoshlingGroups();
		MoshlingCollectionRoot.Instance._MoshlingTreehouseUI.SetMoshlingCollectionMode(MoshlingTreehouseUI.Mode.MOSHLING_COLLECTION_ANIM, moshling);
		SetTreehouseFloorForMoshling(moshling);
		// Dragging stays off during the win animation so the player cannot scroll away from the
		// new creature.
		MoshlingCollectionRoot.Instance.SetDraggingAllowed(false);
		SetVisible(true);
	}

	public void ShowTutorial()
	{
	}

	/// <summary>
	/// The top bar is hidden while the collection is visible and shown again when it is hidden.
	/// </summary>
	public void SetVisible(bool visible)
	{
		Visible = visible;
		_MoshlingUIRoot.SetActive(visible);
		_MoshlingBGRoot.SetActive(visible);
		_MoshlingTreehouseUI.SetEnabled(visible);
		
		// TopBarWindow.Instance may be null if this is the ingame HUD
		if(TopBarWindow.Instance != null)
		{
			TopBarWindow.Instance.gameObject.SetActive(!visible);
		}
	}

	public void Activate()
	{
		SetDraggingAllowed(true);
	}
	
	public GameObject GetGameObjectForMoshling(Moshling moshling)
	{
		// Returns null when no set is current or the creature is not on the visible floor.
		MoshlingCollectionSet collectionSet = this._MoshlingTreehouseUI.GetCurrentMoshlingCollectionSet();
		if(collectionSet != null)
		{
			MoshlingCollectionMoshling moshlingItem = collectionSet.GetMoshlingCollectionMoshling(moshling);
			if(moshlingItem != null)
			{
				return moshlingItem.gameObject;
			}
		}
		return null;
	}

	public void SetTreehouseFloorForMoshling(Moshling moshling)
	{
		// Check to see if this might be running before the collection UI is ready
		if(!IsReady)
		{
			return;
		}
		
		this._MoshlingTreehouseUI.SetVisibleCollectionSetForMoshling(moshling);
	}
	
	public void SetTreehouseFloor(int floor)
	{
		// Check to see if this might be running before the collection UI is ready
		if(!IsReady)
		{
			return;
		}
		
		this._MoshlingTreehouseUI.SetVisibleCollectionSet(floor);
	}
	
	public void SetDraggingAllowed(bool draggingAllowed)
	{
		// Check to see if this might be running before the collection UI is ready
		if(!IsReady)
		{
			return;
		}
		
		this._MoshlingTreehouseUI.SetDraggingAllowed(draggingAllowed);
	}
}
