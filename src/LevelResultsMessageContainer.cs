/*
 * Stores a callback and runs it when Anim__MessageAppearComplete is called; if none was set,
 * nothing happens.
 */
using System;
using UnityEngine;

public class LevelResultsMessageContainer : MonoBehaviour
{
	private Action _onMessageAppearedCallback;

	public void Setup(Action onMessageAppeared)
	{
		_onMessageAppearedCallback =  onMessageAppeared;
	}

		public void Anim__MessageAppearComplete()
	{
		if(_onMessageAppearedCallback != null)
		{
			_onMessageAppearedCallback();
		}
	}
}
