using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The game scene's root of the board: _Root is what the board view hangs under, the board camera
/// (GameViewCamera) is a child, and the boss hand's start and end markers sit here. The prefabs the
/// board view instantiates for boosts, the nuke and the boss hand are loaded from the GameAssets
/// bundle, named after the component each carries.
/// </summary>
public class GameViewRoot : SingletonBehaviour<GameViewRoot>
{
	private const float SHAKE_TIME = 0.4f;
	private const float SHAKE_AMOUNT = 0.15f;

	public GameObject _Root;
	public Transform _BossHandStartPosition;
	public Transform _BossHandEndPosition;

	// The camera that draws the board; GetComponentInChildren<Camera>() finds it.
	[SerializeField]
	private GameViewCamera _GameViewCamera;

	[NonSerialized] public GameObject _HammerBoostPrefab;
	[NonSerialized] public GameObject _ReShuffleBoostPrefab;
	[NonSerialized] public GameObject _TeleportBoostPrefab;
	[NonSerialized] public GameObject _NukeJellyPrefab;
	[NonSerialized] public GameObject _BossHandPrefab;

	private Coroutine _shake;
	private Vector3 _rootRestPosition;

	protected override void Awake()
	{
		base.Awake();
		_HammerBoostPrefab = LoadPrefab("HammerBoostVisual");
		_ReShuffleBoostPrefab = LoadPrefab("ReshuffleBoostVisual");
		_TeleportBoostPrefab = LoadPrefab("TeleportBoostVisual");
		_NukeJellyPrefab = LoadPrefab("NukeJellyAnimation");
		_BossHandPrefab = LoadPrefab("BossHand");
	}

	private static GameObject LoadPrefab(string name)
	{
		return SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(string.Format("{0}:{1}", "GameAssets", "prefabs/" + name));
	}

	/// <summary>
	/// Shakes the board root for a moment (hammer hits) and puts it back where it was.
	/// </summary>
	public void ShakeGameBoard()
	{
		if (_shake != null)
		{
			StopCoroutine(_shake);
			_Root.transform.localPosition = _rootRestPosition;
		}
		_shake = StartCoroutine(Shake());
	}

	private IEnumerator Shake()
	{
		_rootRestPosition = _Root.transform.localPosition;
		float elapsed = 0f;
		while (elapsed < SHAKE_TIME)
		{
			float strength = SHAKE_AMOUNT * (1f - elapsed / SHAKE_TIME);
			_Root.transform.localPosition = _rootRestPosition + new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0f);
			yield return null;
			elapsed += Time.deltaTime;
		}
		_Root.transform.localPosition = _rootRestPosition;
		_shake = null;
	}
}
