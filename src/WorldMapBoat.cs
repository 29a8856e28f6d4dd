/*
 * Moves a boat along a spline over a set time, shows the left- or right-facing sprite by which way
 * x moved, and calls an optional callback once it arrives.
 */
using System;
using UnityEngine;

public class WorldMapBoat : MonoBehaviour
{
	private bool _followingSpline;
	private RageSpline _spline;
	private float _startTime;
	private float _duration;
	private Action _completedAction;

	[SerializeField]
	private GameObject _leftBoat;
	[SerializeField]
	private GameObject _rightBoat;

	public void FollowCurve(RageSpline spline, float duration, Action completedAction)
	{
		_spline = spline;
		_startTime = Time.time;
		_duration = duration;
		_completedAction = completedAction;
		_followingSpline = true;
	}

	public void TurnLeft()
	{
		_leftBoat.SetActive(true);
		_rightBoat.SetActive(false);
	}

	public void TurnRight()
	{
		_leftBoat.SetActive(false);
		_rightBoat.SetActive(true);
	}

	void Update()
	{
		if (!_followingSpline)
		{
			return;
		}

		// Elapsed time over duration gives progress; with a duration of 2 and 1 second elapsed,
		// the boat is at 0.5.
		float percentComplete = (Time.time - _startTime) / _duration;

		if (percentComplete > 1f)
		{
			percentComplete = 1f;
			_followingSpline = false;
		}

		Vector3 oldPos = transform.position;

		// The spline point is scaled by the x lossy scale alone and offset by the spline's
		// position, and z is pinned to the spline's plane.
		Vector3 newPos = _spline.spline.GetPointFastInterpolated(percentComplete) * _spline.transform.lossyScale.x;
		newPos += _spline.transform.position;
		newPos.z = _spline.transform.position.z;

		transform.position = newPos;

		// A move to smaller x shows the left boat; no movement shows the right one.
		if (oldPos.x > transform.position.x)
		{
			TurnLeft();
		}
		else
		{
			TurnRight();
		}

        // Following stops when progress hits 1, so the callback runs only in the frame the end is
        // reached.
        if (!_followingSpline && _completedAction != null)
        {
            _completedAction();
        }
	}
}
