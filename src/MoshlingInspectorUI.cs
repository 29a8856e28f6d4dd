/*
 * A popup that shows a moshling's localized name and bio in a scrollable panel. SetupAndOpen
 * pushes it onto the game window stack and fills the labels through the open callback. The close
 * button, a click on the fall-through collider, or the Android back button closes it.
 */
using UnityEngine;
using System;


public class MoshlingInspectorUI : UIWindow<MoshlingInspectorUI> 
{
	public UILabel 				_NameLabel;
	public UILabel 				_BodyTextLabel;
	public GameObject			_CloseButton;
	public GameObject			_FallThroughCollider;
	public UIDraggablePanel		_DraggablePanel;
	public Vector2				_OffsetFromMoshling = new Vector2(144, 100);
	
	protected override void Awake()
	{
		// Clicks on the fall-through collider close the window in the same way as the close
		// button.
		UIEventListener.Get(_CloseButton).onClick += (GameObject go) => CloseButtonPressed();
		UIEventListener.Get(_FallThroughCollider).onClick += (GameObject go) => CloseButtonPressed();
		base.Awake();
	}
	
	private void CloseButtonPressed()
	{
		if (IsUIWindowOpen())
		{
			CloseUIWindow();
		}
	}
	
	public override bool ShouldUseBlur
	{
		get
		{
			return false;
		}
	}
	
	public static void SetupAndOpen(Moshling moshling, int number, Color color, Vector3 moshlingPosition, Action completeCallback)
	{
		OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, 
		             (moshlingInspectorUI) => { ((MoshlingInspectorUI)moshlingInspectorUI).Setup(moshling, number, color, moshlingPosition); }, 
		             (a) => {}, 
		             completeCallback);
	}
	
	private void Setup(Moshling moshling, int number, Color color, Vector3 moshlingPosition)
	{
		_NameLabel.FormatFromLocaKey(moshling.DisplayName);
		// A BioDescription of "abc" gives the key "MOSHLING_BIO_ABC".
		_BodyTextLabel.locaKey = "MOSHLING_BIO_" + moshling.BioDescription.ToUpper(); // force capitalization on moshling bios
		_BodyTextLabel.gameObject.SetActive(true);
	}
	
	public override void OnWindowOpen ()
	{
		base.OnWindowOpen ();
		// The panel is reset before clamping, so each opening starts the bio from the panel's
		// reset position and within bounds.
		_DraggablePanel.ResetPosition();
		_DraggablePanel.RestrictWithinBounds(true);
	}
	
	public override void AndroidBackButtonPressed ()
	{
		CloseUIWindow();
	}
}
