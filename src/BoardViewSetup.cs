using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The art every board view shares: the board atlas, the effects (FXMaster), the materials for
/// sprite planes, jellies, moshlings and the board background, and the prefabs the views take from
/// the object pools (jelly, sprite sheet plane, sludge form). Each "Shared" material is one copy of
/// its source material that all views use, so a texture set on it shows everywhere; the NoClip
/// variants are used where a piece draws outside the board's clipping mask. The pooled prefabs are
/// loaded from the GameAssets bundle, named after the component they carry, and their pools (and
/// those of the effects) are made in the pool container the first time a view asks for a prefab.
/// </summary>
public class BoardViewSetup : DependableSingleton<BoardViewSetup>
{
	private const int INITIAL_POOL_SIZE = 2;

	public UIAtlas _BoardAtlas;
	public FXMaster _FXMasterPrefab;

	[SerializeField] private Material _SpriteSheetPlaneMaterial;
	[SerializeField] private Material _JellyMaterial;
	[SerializeField] private Material _MoshlingMaterial;
	[SerializeField] private Material _BoardBackgroundMaterial;

	private GameObject _jellyPrefab;
	private GameObject _spriteSheetPlanePrefab;
	private GameObject _sludgeFormPrefab;
	private bool _poolsCreated;

	public Material SharedSpriteSheetPlaneMaterial { get; private set; }
	public Material SharedSpriteSheetPlaneNoClipMaterial { get; private set; }
	public Material SharedJellyMaterial { get; private set; }
	public Material SharedJellyNoClipMaterial { get; private set; }
	public Material SharedMoshlingMaterial { get; private set; }
	public Material SharedMoshlingNoClipMaterial { get; private set; }
	public Material BoardBackgroundMaterial { get; private set; }

	public GameObject _JellyPrefab
	{
		get { CreatePools(); return _jellyPrefab; }
	}

	public GameObject _SpriteSheetPlane
	{
		get { CreatePools(); return _spriteSheetPlanePrefab; }
	}

	public GameObject _SludgeFormPrefab
	{
		get { CreatePools(); return _sludgeFormPrefab; }
	}

	protected override void Awake()
	{
		base.Awake();

		SharedSpriteSheetPlaneMaterial = Copy(_SpriteSheetPlaneMaterial, "SharedSpriteSheetPlane");
		SharedSpriteSheetPlaneNoClipMaterial = Copy(_SpriteSheetPlaneMaterial, "SharedSpriteSheetPlaneNoClip");
		SharedJellyMaterial = Copy(_JellyMaterial, "SharedJelly");
		SharedJellyNoClipMaterial = Copy(_JellyMaterial, "SharedJellyNoClip");
		SharedMoshlingMaterial = Copy(_MoshlingMaterial, "SharedMoshling");
		SharedMoshlingNoClipMaterial = Copy(_MoshlingMaterial, "SharedMoshlingNoClip");
		BoardBackgroundMaterial = Copy(_BoardBackgroundMaterial, "BoardBackground");

		_jellyPrefab = LoadPrefab("Jelly");
		_spriteSheetPlanePrefab = LoadPrefab("SpriteSheetPlane");
		_sludgeFormPrefab = LoadPrefab("SludgeForm");
		CreatePools();

		Ready();
	}

	private static Material Copy(Material source, string name)
	{
		Material copy = source != null ? new Material(source) : new Material(Shader.Find("Diffuse"));
		copy.name = name;
		return copy;
	}

	private static GameObject LoadPrefab(string name)
	{
		return SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(string.Format("{0}:{1}", "GameAssets", "prefabs/" + name));
	}

	/// <summary>
	/// Makes a pool for each pooled prefab and effect that the pool container does not have yet.
	/// Does nothing until the container exists.
	/// </summary>
	private void CreatePools()
	{
		if (_poolsCreated)
		{
			return;
		}
		GameObjectPoolContainer container = SingletonBehaviour<GameObjectPoolContainer>.Instance;
		if (container == null)
		{
			return;
		}
		_poolsCreated = true;

		HashSet<string> pooledNames = new HashSet<string>();
		foreach (ObjectPool pool in container.GetComponentsInChildren<ObjectPool>())
		{
			if (pool.ObjectToInstantiate != null)
			{
				pooledNames.Add(pool.ObjectToInstantiate.name);
			}
		}

		List<UnityEngine.Object> pooled = new List<UnityEngine.Object> { _jellyPrefab, _spriteSheetPlanePrefab, _sludgeFormPrefab };
		if (_FXMasterPrefab != null)
		{
			pooled.AddRange(_FXMasterPrefab.AllEffects().ConvertAll(effect => (UnityEngine.Object)effect));
		}
		foreach (UnityEngine.Object prefab in pooled)
		{
			if (prefab != null && pooledNames.Add(prefab.name))
			{
				container.CreatePoolForObject(prefab, INITIAL_POOL_SIZE, GameObjectPoolContainer.ActiveScene.InGame);
			}
		}
	}
}
