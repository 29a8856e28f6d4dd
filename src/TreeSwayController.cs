/*
 * Staggers the start times of sway animations on objects tagged SwayingTree by their x position,
 * so trees sway in a wave from left to right.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeSwayController : MonoBehaviour
{
	private List<Animation> _treeAnimations = new List<Animation>();
	public float _StartTimeVariance = 1f;
	private float _minPositionX = float.MaxValue;
	private float _maxPositionX = float.MinValue;
	
	void Awake()
	{
		GameObject[] trees = GameObject.FindGameObjectsWithTag("SwayingTree");
		foreach (GameObject tree in trees)
		{
			Animation treeAnimation = tree.GetComponent<Animation>();
			if (treeAnimation == null)
				continue;
			
			_treeAnimations.Add(treeAnimation);
			if (tree.transform.position.x < _minPositionX)
			{
				_minPositionX = tree.transform.position.x;
			}
			if (tree.transform.position.x > _maxPositionX)
			{
				_maxPositionX = tree.transform.position.x;
			}
		}
		float positionRangeX = _maxPositionX - _minPositionX;
		foreach (Animation treeAnimation in _treeAnimations)
		{
			// Position is mapped to 0..1 across the span of trees. Trees at x 0, 5 and 10 with
			// variance 1 start at 0, 0.5 and 1 second. A single tree, or trees sharing one x, all
			// start at 0.
			float weightedStartTimeVariance = positionRangeX > 0f ? (treeAnimation.transform.position.x - _minPositionX) / positionRangeX : 0f;
			if (treeAnimation["WobblyTreeSway"] != null)
			{
				treeAnimation["WobblyTreeSway"].time = weightedStartTimeVariance * _StartTimeVariance;
			}
			if (treeAnimation["ConiferTreeSway"] != null)
			{
				treeAnimation["ConiferTreeSway"].time = weightedStartTimeVariance * _StartTimeVariance;
			}
		}
	}
}
