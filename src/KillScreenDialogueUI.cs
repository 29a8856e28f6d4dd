/*
 * Keeps one message overlay that starts hidden and, when asked, shows a localised message over the
 * focused window parent, on that parent's layer.
 */
using UnityEngine;

public class KillScreenDialogueUI : DependableSingleton<KillScreenDialogueUI>
{
	[SerializeField]
	private UILabel _messageLabel;

	protected override void Awake()
	{
		base.Awake();
		base.gameObject.SetActive(value: false);
		Ready();
	}

	public void SetupAndShowWith(string messageLabelKey)
	{
		_messageLabel.locaKey = messageLabelKey;
		base.gameObject.SetActive(value: true);
		// Takes x and y from the focused parent and fixes z at -1. The layer is then copied onto
		// every child so the whole overlay shares the focused parent's layer.
		base.transform.position = new Vector3(SingletonBehaviour<WindowStackController>.Instance._FocusedParent.gameObject.transform.position.x, SingletonBehaviour<WindowStackController>.Instance._FocusedParent.gameObject.transform.position.y, -1f);
		base.gameObject.SetLayerRecursively(SingletonBehaviour<WindowStackController>.Instance._FocusedParent.gameObject.layer);
	}

	protected override void OnDestroy()
	{
	}
}
