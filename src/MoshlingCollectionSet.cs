/*
 * Builds and runs one page of a collection screen: the moshlings in a set are placed on shelves,
 * with a background, an owned count and a reward panel. SetupForSet only stores its arguments and
 * raises a flag. The next Update then loads the group and textures, creates one tile per moshling
 * and counts the ones owned. HandleTreehouseLoaded then binds each tile to its moshling and fires
 * the load-complete listener, and later calls such as SetShowingMoshling recount only once that
 * has happened. While a moshling is made to follow another object, Update also moves it to that
 * object every frame until StopMoshlingFollowingGameObject is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoshlingCollectionSet : MonoBehaviour
{
	private const float BG_PORTRAIT_WIDTH = 640f;

	private const float BG_PORTRAIT_HEIGHT = 960f;

	private const float MOSHLING_ACTIVE_Z_MOVEMENT = -0.5f;

	private const float LABEL_FADE_TIME = 0.4f;

	public UITexture _BG;

	public UITexture _BGBitBottom;

	private Texture BGTexture;

	private Texture BGBottomBitTexture;

	public GameObject _MoshlingsRoot;

	public GameObject _MoshlingPrefab;

	public GameObject _MoshlingPrefab_portrait;

	public UILabel _GroupCountLabel;

	public GameObject _GroupCountRoot;

	public UILabel _GroupDescriptionLabel;

	public UILabel _RewardAmount;

	public UITexture _MedallionTexture;

	public GameObject _UIRootLandscape;

	private Color _nameLabelColor1;

	private Color _nameLabelColor2;

	/// <summary>
	/// Set id passed as a string to MoshlingLoader.LoadMoshlingGroup during deferred setup.
	/// </summary>
	private int _collectionSet;

	/// <summary>
	/// View index; in landscape its parity picks the background and whether the bottom strip is
	/// shown.
	/// </summary>
	private int _viewIndex;

	private List<Moshling> _moshlingsInSet;

	/// <summary>
	/// Raised by SetupForSet and cleared by the next Update, which does the actual build.
	/// </summary>
	private bool _doSetup;

	/// <summary>
	/// One tile per entry of _moshlingsInSet, in the same order; HandleTreehouseLoaded pairs them
	/// by index.
	/// </summary>
	private List<MoshlingCollectionMoshling> _moshlingCollectionMoshlings;

	private bool _initialised;

	/// <summary>
	/// Count the labels and medallion display, which can lag _moshlingCountOwned by one while a
	/// reward is shown.
	/// </summary>
	private int _moshlingCountToShow;

	/// <summary>
	/// Number of set members whose level MapProgressController reports as completed.
	/// </summary>
	private int _moshlingCountOwned;

	private bool _showingMoshlingReward;

	public Action<MoshlingCollectionMoshling, bool> MoshlingTouched;

	private Moshling _moshlingBeingShown;

	private GameObject _objectForMoshlingToFollow;

	private MoshlingCollectionMoshling _moshlingToDoTheFollowing;

	/// <summary>
	/// Starts as a no-op so it can be invoked before anyone registers; it is reset to a no-op after
	/// each call so it fires once.
	/// </summary>
	private Action _setLoadCompleteListener = delegate
	{
	};

	public MoshlingGroup MoshlingGroup
	{
		get;
		private set;
	}

	public int MoshlingCountToShow
	{
		get
		{
			return _moshlingCountToShow;
		}
		set
		{
			_moshlingCountToShow = value;
			// Falls back to a set size of 1 when no list is stored yet. For example, 5 in the set
			// with 3 shown gives a missing count of 2, and the count root is hidden once nothing
			// is missing.
			int setSize = 1;
			if (_moshlingsInSet != null)
			{
				setSize = _moshlingsInSet.Count;
			}
			int missingCount = setSize - _moshlingCountToShow;
			_GroupCountRoot.SetActive(missingCount > 0);
			_GroupCountLabel.locaKey = "MOSHLING_COLLECTION_COLLECT_COUNT_MULTIPLE";
			_GroupCountLabel.FormatFromLocaKey(missingCount);
			UpdateBoostSprite();
		}
	}

	public void Awake()
	{
		switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
		{
		case DeviceManager.OrientationType.PORTRAIT:
			_UIRootLandscape.SetActive(false);
			break;
		default:
			_UIRootLandscape.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Destroys the tiles this component instantiated and drops its texture references.
	/// </summary>
	public void OnDestroy()
	{
		if (_moshlingCollectionMoshlings != null)
		{
			foreach (MoshlingCollectionMoshling moshlingCollectionMoshling in _moshlingCollectionMoshlings)
			{
				if (moshlingCollectionMoshling != null && moshlingCollectionMoshling.gameObject != null)
				{
					UnityEngine.Object.Destroy(moshlingCollectionMoshling.gameObject);
				}
			}
		}
		_BG.mainTexture = null;
		_BGBitBottom.mainTexture = null;
		BGTexture = null;
		BGBottomBitTexture = null;
	}

	public bool IsShowingMoshlingReward()
	{
		return _showingMoshlingReward;
	}

	public int GetNumMoshlingsToCompleteSet()
	{
		// Requires SetupForSet to have supplied the list; the result is based on the shown count,
		// not the owned count.
		return _moshlingsInSet.Count - MoshlingCountToShow;
	}

	private void HandleNewMoshlingShowing(Moshling moshlingBeingShown)
	{
		// Undoes the earlier -0.5 z offset on the tile that was previously shown before applying
		// it to the new one, so at most one tile is pushed forward at a time.
		if (_moshlingBeingShown != null)
		{
			MoshlingCollectionMoshling moshlingCollectionMoshling = GetMoshlingCollectionMoshling(_moshlingBeingShown);
			Vector3 localPosition = moshlingCollectionMoshling._MoshlingTexture.transform.localPosition;
			localPosition.z -= -0.5f;
			moshlingCollectionMoshling._MoshlingTexture.transform.localPosition = localPosition;
		}
		_moshlingBeingShown = moshlingBeingShown;
		if (_moshlingBeingShown != null)
		{
			MoshlingCollectionMoshling moshlingCollectionMoshling2 = GetMoshlingCollectionMoshling(_moshlingBeingShown);
			Vector3 localPosition2 = moshlingCollectionMoshling2._MoshlingTexture.transform.localPosition;
			localPosition2.z += -0.5f;
			moshlingCollectionMoshling2._MoshlingTexture.transform.localPosition = localPosition2;
		}
	}

	public void SetShowingMoshling(Moshling moshlingBeingShown)
	{
		// Passing null ends the reward display and restores the plain count.
		_showingMoshlingReward = (moshlingBeingShown != null);
		HandleNewMoshlingShowing(moshlingBeingShown);
		if (_initialised)
		{
			// While a reward is shown, one fewer than the owned count is displayed, so the newly
			// won moshling is not counted yet. The owned value used here is the one from the
			// previous tally, which is refreshed below.
			MoshlingCountToShow = ((!_showingMoshlingReward) ? _moshlingCountOwned : (_moshlingCountOwned - 1));
			_moshlingCountOwned = 0;
			foreach (Moshling item in _moshlingsInSet)
			{
				if (SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(item.AssetName))
				{
					_moshlingCountOwned++;
				}
			}
			UpdateBoostSprite();
		}
	}

	private void UpdateBoostSprite()
	{
		// The medallion is grey until the shown count reaches the set size. The branches pick the
		// reward text from which prizes are above zero: both, hard only, or otherwise soft.
		bool setComplete = MoshlingCountToShow >= _moshlingsInSet.Count;
		_MedallionTexture.color = ((!setComplete) ? Color.grey : Color.white);
		if (MoshlingGroup.CollectSoftPrize > 0 && MoshlingGroup.CollectHardPrize > 0)
		{
			// Once the set is complete, the group description, formatted with both prizes,
			// replaces the reward amount.
			if (setComplete)
			{
				_GroupDescriptionLabel.enabled = true;
				_GroupDescriptionLabel.locaKey = MoshlingGroup.GroupNameKey;
				_GroupDescriptionLabel.FormatFromLocaKey(MoshlingGroup.CollectSoftPrize, MoshlingGroup.CollectHardPrize);
				_RewardAmount.enabled = false;
			}
			else
			{
				_RewardAmount.enabled = true;
				_RewardAmount.locaKey = "MOSHLING_SET_COMPLETE_REWARD_SOFT_AND_HARD";
				_RewardAmount.FormatFromLocaKey(MoshlingGroup.CollectSoftPrize, MoshlingGroup.CollectHardPrize);
				_GroupDescriptionLabel.enabled = false;
			}
		}
		else if (MoshlingGroup.CollectHardPrize > 0)
		{
			if (setComplete)
			{
				_GroupDescriptionLabel.enabled = true;
				_GroupDescriptionLabel.locaKey = MoshlingGroup.GroupNameKey;
				_GroupDescriptionLabel.FormatFromLocaKey(MoshlingGroup.CollectSoftPrize, MoshlingGroup.CollectHardPrize);
				_RewardAmount.enabled = false;
			}
			else
			{
				_RewardAmount.enabled = true;
				_RewardAmount.locaKey = "MOSHLING_SET_COMPLETE_REWARD_HARD";
				_RewardAmount.FormatFromLocaKey(MoshlingGroup.CollectHardPrize);
				_GroupDescriptionLabel.enabled = false;
			}
		}
		else if (setComplete)
		{
			_GroupDescriptionLabel.enabled = true;
			_GroupDescriptionLabel.locaKey = MoshlingGroup.GroupNameKey;
			_GroupDescriptionLabel.FormatFromLocaKey(MoshlingGroup.CollectSoftPrize, MoshlingGroup.CollectHardPrize);
			_RewardAmount.enabled = false;
		}
		else
		{
			_RewardAmount.enabled = true;
			_RewardAmount.locaKey = "MOSHLING_SET_COMPLETE_REWARD_SOFT";
			_RewardAmount.FormatFromLocaKey(MoshlingGroup.CollectSoftPrize);
			_GroupDescriptionLabel.enabled = false;
		}
		_MedallionTexture.gameObject.SetActive(true);
	}

	public MoshlingCollectionMoshling GetMoshlingCollectionMoshling(Moshling moshling)
	{
		// Matches by AssetName and returns the first match, or null when none matches.
		foreach (MoshlingCollectionMoshling moshlingCollectionMoshling in _moshlingCollectionMoshlings)
		{
			if (moshlingCollectionMoshling.Moshling.AssetName == moshling.AssetName)
			{
				return moshlingCollectionMoshling;
			}
		}
		return null;
	}

	public void SetupForSet(int collectionSet, int viewIndex, List<Moshling> moshlingsInSet)
	{
		// Clearing _initialised here means SetShowingMoshling skips its recount and a newly
		// registered listener waits until Update has rebuilt the set.
		_initialised = false;
		_collectionSet = collectionSet;
		_viewIndex = viewIndex;
		_moshlingsInSet = moshlingsInSet;
		_doSetup = true;
	}

	public void SetMoshlingCollectionSetLoadCompleteListener(Action completeListener)
	{
		_setLoadCompleteListener = completeListener;
		// If setup has already finished, the listener fires at once instead of waiting.
		if (_initialised)
		{
			InitialisationComplete();
		}
	}

	private void InitialisationComplete()
	{
		_setLoadCompleteListener();
		_setLoadCompleteListener = delegate
		{
		};
	}

	private GameObject LoadMoshlingPrefab()
	{
		// Only LANDSCAPE gets the landscape prefab; every other orientation uses the portrait one.
		switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
		{
		case DeviceManager.OrientationType.LANDSCAPE:
			return (GameObject)UnityEngine.Object.Instantiate(_MoshlingPrefab);
		default:
			return (GameObject)UnityEngine.Object.Instantiate(_MoshlingPrefab_portrait);
		}
	}

	protected void Update()
	{
		if (_doSetup)
		{
			_doSetup = false;
			MoshlingGroup = MoshlingLoader.LoadMoshlingGroup(_collectionSet.ToString());
			_moshlingCountOwned = 0;
			_BG.mainTexture = GetBGTexture();
			float shelfYOffset = 0f;
			switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
			{
			case DeviceManager.OrientationType.PORTRAIT:
				// In portrait the background is anchored at the top and the tile at the bottom of
				// a 640 wide view. shelfYOffset shifts the shelves so a 960 high layout is centred, for
				// example a camera height of 1136 gives 568 - 480 = 88.
				_BG.transform.localScale = new Vector3(640f, _BG.mainTexture.height, 1f);
				_BG.pivot = UIWidget.Pivot.Top;
				_BG.transform.localPosition = new Vector3(0f, Match3.Defines.CAMERA_HEIGHT * 0.5f, -1f);
				_BGBitBottom.mainTexture = GetBGBottomBitTexture();
				_BGBitBottom.pivot = UIWidget.Pivot.Bottom;
				_BGBitBottom.transform.localScale = new Vector3(640f, _BGBitBottom.mainTexture.height, 1f);
				_BGBitBottom.transform.localPosition = new Vector3(0f, 0f - Match3.Defines.CAMERA_HEIGHT * 0.5f, -1f);
				shelfYOffset = Match3.Defines.CAMERA_HEIGHT * 0.5f - 480f;
				break;
			default:
				_BG.transform.localScale = new Vector3(Match3.Defines.CAMERA_WIDTH, Match3.Defines.CAMERA_HEIGHT, 1f);
				// In landscape only odd view indexes, which load background 1, get the bottom
				// strip. It is raised by half its texture height and 3.5 units so it sits on the
				// bottom edge of the camera.
				if (_viewIndex % 2 == 1)
				{
					_BGBitBottom.mainTexture = GetBGBottomBitTexture();
					_BGBitBottom.transform.localScale = new Vector3(Match3.Defines.CAMERA_WIDTH, _BGBitBottom.mainTexture.height, 1f);
					_BGBitBottom.transform.localPosition = new Vector3(0f, 0f - Match3.Defines.CAMERA_HEIGHT * 0.5f + (float)_BGBitBottom.mainTexture.height * 0.5f - 3.5f, -1f);
				}
				break;
			}
			if (_moshlingsInSet != null)
			{
				// Spreads the set over the shelves, with the remainder going one each to the first
				// shelves. For example, 7 moshlings on 3 shelves gives an even share of 2 and a
				// remainder of 1, so the shelves hold 3, 2, 2.
				int[] moshlingsPerShelf = new int[Match3.Defines.MOSHLING_COLLECTION_NUM_SHELVES];
				int evenShare = _moshlingsInSet.Count / Match3.Defines.MOSHLING_COLLECTION_NUM_SHELVES;
				int nextExtra = 1;
				for (int i = 0; i < Match3.Defines.MOSHLING_COLLECTION_NUM_SHELVES; i++)
				{
					moshlingsPerShelf[i] = evenShare;
					if (_moshlingsInSet.Count % Match3.Defines.MOSHLING_COLLECTION_NUM_SHELVES >= nextExtra)
					{
						moshlingsPerShelf[i]++;
						nextExtra++;
					}
				}
				_moshlingCollectionMoshlings = new List<MoshlingCollectionMoshling>();
				int moshlingIndex = 0;
				int shelf = 0;
				int column = 0;
				foreach (Moshling item in _moshlingsInSet)
				{
					if (SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(item.AssetName))
					{
						_moshlingCountOwned++;
					}
					GameObject gameObject = LoadMoshlingPrefab();
					MoshlingCollectionMoshling component = gameObject.GetComponent<MoshlingCollectionMoshling>();
					gameObject.transform.SetParentMaintainingTransform(_MoshlingsRoot.transform);
					gameObject.SetLayerRecursively(_MoshlingsRoot.layer);
					// The delegate reads MoshlingTouched when a touch happens, so a handler
					// assigned after setup is still reached.
					component.Touched = delegate(MoshlingCollectionMoshling moshlingGO, bool touched)
					{
						MoshlingTouched(moshlingGO, touched);
					};
					_moshlingCollectionMoshlings.Add(component);
					// A shelf with a single moshling is split into two columns, so that moshling
					// lands at -CAMERA_WIDTH/4 rather than the centre.
					float columnCount = moshlingsPerShelf[shelf];
					if (moshlingsPerShelf[shelf] == 1)
					{
						columnCount += 1f;
					}
					// In landscape, column and shelf for this index come from the Defines lookups.
					// columnCount above still uses the shelf from the running counter.
					if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
					{
						column = Match3.Defines.MOSHLING_COLLECTION_GET_SHELF_X_COL(moshlingIndex);
						shelf = Match3.Defines.MOSHLING_COLLECTION_GET_SHELF_INDEX(moshlingIndex);
					}
					float columnWidth = Match3.Defines.CAMERA_WIDTH / columnCount;
					float y = shelfYOffset + Match3.Defines.MOSHLING_COLLECTION_GET_SHELF_YPOS(shelf);
					// X is the centre of the column within CAMERA_WIDTH divided into columnCount equal
					// cells.
					Vector3 pos = new Vector3((float)(-Match3.Defines.CAMERA_WIDTH) * 0.5f + (float)column * columnWidth + 0.5f * columnWidth, y, gameObject.transform.localPosition.z);
					component.SetPosition(pos.x, pos.y);
					moshlingIndex++;
					// Running counter: advances the column and wraps to the next shelf once the
					// current shelf's share is filled.
					column++;
					if (column >= moshlingsPerShelf[shelf])
					{
						column = 0;
						shelf++;
					}
				}
			}
			// Setting the property also refreshes the count label and reward panel; the explicit
			// UpdateBoostSprite call repeats that.
			MoshlingCountToShow = _moshlingCountOwned;
			UpdateBoostSprite();
			SingletonBehaviour<MoshlingCollectionRoot>.Instance._MoshlingTreehouseUI.MoshlingCollectionSetCreated();
			HandleTreehouseLoaded();
		}
		if (_objectForMoshlingToFollow != null && _moshlingToDoTheFollowing != null)
		{
			// Each frame the followed object's local position is added to its parent's local
			// position. The moshling's own transform is zeroed, its former local position goes to
			// the label offset, and the summed position becomes the moshling offset.
			Vector2 offset = new Vector2(_objectForMoshlingToFollow.transform.parent.localPosition.x + _objectForMoshlingToFollow.transform.localPosition.x, _objectForMoshlingToFollow.transform.parent.localPosition.y + _objectForMoshlingToFollow.transform.localPosition.y);
			_moshlingToDoTheFollowing.SetLabelOffsetPosition(_moshlingToDoTheFollowing.transform.localPosition.x, _moshlingToDoTheFollowing.transform.localPosition.y);
			_moshlingToDoTheFollowing.transform.localPosition = Vector3.zero;
			_moshlingToDoTheFollowing.SetMoshlingOffsetPosition(offset.x, offset.y);
		}
	}

	public bool HasGotAllMoshlingsInSet()
	{
		// Compares against the owned count, not the possibly lower shown count.
		return _moshlingsInSet.Count == _moshlingCountOwned;
	}

	public Vector2 GetMoshlingFollowingOffset()
	{
		if (_moshlingToDoTheFollowing != null)
		{
			return _moshlingToDoTheFollowing.MoshlingOffsetPosition;
		}
		return Vector2.zero;
	}

	public Vector3? MakeMoshlingFollowGameObject(GameObject objectToFollow, string moshlingName)
	{
		Vector3? result = default(Vector3?);
		MoshlingCollectionMoshling moshlingCollectionMoshling = null;
		// There is no early break, so if several tiles share the name, the last one is used.
		foreach (MoshlingCollectionMoshling moshlingCollectionMoshling2 in _moshlingCollectionMoshlings)
		{
			if (moshlingCollectionMoshling2.Moshling.AssetName == moshlingName)
			{
				moshlingCollectionMoshling = moshlingCollectionMoshling2;
			}
		}
		if (moshlingCollectionMoshling != null)
		{
			_moshlingToDoTheFollowing = moshlingCollectionMoshling;
			_objectForMoshlingToFollow = objectToFollow;
			// The child Animation is turned off while following; StopMoshlingFollowingGameObject
			// turns it back on. The returned value is the tile's position before following, or
			// null when no tile matches.
			_moshlingToDoTheFollowing.GetComponentInChildren<Animation>().enabled = false;
			result = _moshlingToDoTheFollowing.transform.localPosition;
		}
		else
		{
			Debug.LogError("No moshling found to be followed");
		}
		return result;
	}

	public void StopMoshlingFollowingGameObject(Vector3 finalPosition)
	{
		if (_moshlingToDoTheFollowing != null)
		{
			_moshlingToDoTheFollowing.SetMoshlingOffsetPosition(0f, 0f);
			_moshlingToDoTheFollowing.GetComponentInChildren<Animation>().enabled = true;
			_moshlingToDoTheFollowing.transform.localPosition = finalPosition;
			// The label offset is set to the negation of finalPosition.
			_moshlingToDoTheFollowing.SetLabelOffsetPosition(0f - finalPosition.x, 0f - finalPosition.y);
		}
		_objectForMoshlingToFollow = null;
		_moshlingToDoTheFollowing = null;
	}

	private void HandleTreehouseLoaded()
	{
		int index = 0;
		// Assumes _moshlingCollectionMoshlings was built from this same list in the preceding
		// Update, so indexes line up.
		foreach (Moshling item in _moshlingsInSet)
		{
			MoshlingCollectionMoshling moshlingCollectionMoshling = _moshlingCollectionMoshlings[index];
			moshlingCollectionMoshling.SetupForMoshling(item);
			index++;
		}
		_initialised = true;
		InitialisationComplete();
	}

	protected Texture GetBGTexture()
	{
		// Returns the cached texture; Unity's object-to-bool conversion treats a destroyed texture
		// as absent, so it would be loaded again.
		if ((bool)BGTexture)
		{
			return BGTexture;
		}
		switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
		{
		case DeviceManager.OrientationType.PORTRAIT:
			BGTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "MoshlingBits", "Textures/MoshlingCollection/Collection_Background_Portrait"));
			return BGTexture;
		default:
		{
			// In landscape, even view indexes load background 2 and odd ones background 1, for
			// example view 0 loads background 2.
			int backgroundIndex = (_viewIndex + 1) % 2;
			string assetName = $"Textures/MoshlingCollection/CollectionBG{backgroundIndex + 1}";
			BGTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "MoshlingBits", assetName));
			return BGTexture;
		}
		}
	}

	protected Texture GetBGBottomBitTexture()
	{
		// Cached the same way as GetBGTexture; portrait uses a tile texture and every other
		// orientation uses the landscape strip.
		if ((bool)BGBottomBitTexture)
		{
			return BGBottomBitTexture;
		}
		string assetName = null;
		switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
		{
		case DeviceManager.OrientationType.PORTRAIT:
			assetName = string.Format("Textures/MoshlingCollection/Collection_Tile_Portrait");
			break;
		default:
			assetName = string.Format("Textures/MoshlingCollection/CollectionBG1_BottomBit");
			break;
		}
		BGBottomBitTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "MoshlingBits", assetName));
		return BGBottomBitTexture;
	}
}
