/*
 * Groups player tokens at one map point into a fixed set of slot transforms, one token per slot.
 * The token array is sized lazily from the slot count on first add. A token placed in an occupied
 * slot pushes the old one to the lowest empty slot, or hides it when all slots are full. A click
 * on the cluster toggles between the expand and contract animations.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapTokenCluster : MonoBehaviour
{
	[SerializeField]
	private List<Transform> _animationTransforms;
	
	private PlayerMapToken[] _mapTokens;
	
	private bool			_expanded;
	
	/// <summary>
	/// A cluster for a map built from data: one slot transform per token, side by side.
	/// </summary>
	public static MapTokenCluster Create(Transform parent, int slots)
	{
		GameObject go = new GameObject("MapTokenCluster");
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.AddComponent<Animation>();
		MapTokenCluster cluster = go.AddComponent<MapTokenCluster>();
		cluster._animationTransforms = new List<Transform>();
		for (int i = 0; i < slots; i++)
		{
			Transform slot = new GameObject("Slot" + i).transform;
			slot.parent = go.transform;
			// Slots sit 0.2 apart along x at z -1, so three slots land at x 0, 0.2 and 0.4.
			slot.localPosition = new Vector3(0.2f * i, 0f, -1f);
			cluster._animationTransforms.Add(slot);
		}
		return cluster;
	}
	
	void Awake()
	{
		UIEventListener.Get(gameObject).onClick += Clicked;
	}
	
	public bool AddPlayerTokenAtNextPosition(PlayerMapToken playerMapToken)
	{
		if (_mapTokens == null)
		{
			_mapTokens = new PlayerMapToken[_animationTransforms.Count];
		}
		
		int firstIndex = FindLowestEmptyIndex();

		if (firstIndex >= 0)
		{
			AddPlayerTokenAtPosition(playerMapToken, firstIndex, true);
			return true;
		}
		else
		{
			// When every slot is full, the new token is destroyed and false is returned.
			Destroy(playerMapToken.gameObject);
			return false;
		}
	}
	
	public void AddPlayerTokenAtPosition(PlayerMapToken playerMapToken, int index = 0, bool updatePosition = true)
	{
		if (index >= _animationTransforms.Count)
		{
			throw new System.InvalidOperationException(string.Format("Trying to add a player map token using index {0} when there is only room for {1}", index, _animationTransforms.Count));
		}
		
		if (_mapTokens == null)
		{
			_mapTokens = new PlayerMapToken[_animationTransforms.Count];
		}
		
		PlayerMapToken currentToken = _mapTokens[index];
		
		if (currentToken != null)
		{
			// The displaced token's slot is still occupied at this point, so the search cannot
			// return index itself.
			int emptyIndex = FindLowestEmptyIndex();
			if (emptyIndex >= 0)
			{
				AddPlayerTokenAtPosition(currentToken, emptyIndex, true);
			}
			else
			{
				currentToken.gameObject.SetActive(false);
			}
		}
		
		_mapTokens[index] = playerMapToken;
		
		Transform animationTransform = _animationTransforms[index];

		Vector3 pos = playerMapToken.transform.position;
		
		playerMapToken.transform.SetParentMaintainingTransform(animationTransform);
		if (updatePosition)
		{
			playerMapToken.transform.localPosition = Vector3.zero;
		}
		else
		{
			// With updatePosition false, the token keeps its world position after reparenting
			// instead of snapping to the slot.
			playerMapToken.transform.position = pos;
		}
		// Lower slots draw on top: with three slots, index 0 gets depth 3 and index 2 gets depth
		// 1.
		playerMapToken._Border.depth = _animationTransforms.Count - index;
	}
	
	private int FindLowestEmptyIndex()
	{
		for (int i = 0; i < _mapTokens.Length; i++)
		{
			if (_mapTokens[i] == null)
			{
				return i;
			}

		}
		
		return -1;
	}
	
	public Vector3 GetPlayerTokenPosition()
	{
		return _animationTransforms[0].position;
	}
	
	private void Clicked(GameObject target)
	{
		if (_expanded)
		{
			animation.Play("MapTokenContract");
			_expanded = false;
		}
		else
		{
			animation.Play("MapTokenExpand");
			_expanded = true;
		}
	}
	
	public void ClearExceptPlayer(PlayerMapToken mainPlayerToken)
	{
		if (_mapTokens == null)
		{
			return;
		}
		
		for (int i = 0; i < _mapTokens.Length; i++)
		{
			PlayerMapToken mapToken = _mapTokens[i];
			// mainPlayerToken stays in its slot; every other token is destroyed and its slot
			// freed.
			if (mapToken != null && mapToken != mainPlayerToken)
			{
				Destroy( mapToken.gameObject );
				_mapTokens[i] = null;
			}
		}
	}
}
