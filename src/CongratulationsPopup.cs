/*
 * Runs the _onContinue action when the continue button is clicked.
 */
using UnityEngine;
using System;

public class CongratulationsPopup : MonoBehaviour 
{
	public UILabel _moshlingName;
    public UILabel _moshlingNumber;
    public GameObject _continueButton;
	
	/// <summary>
	/// Starts as an empty action, so a click does nothing until a caller replaces it.
	/// </summary>
	public System.Action _onContinue = () => {};

	void Awake()
	{
        if(_continueButton)
        {
            UIEventListener.Get(_continueButton).onClick += delegate(GameObject g) 
            {
                _onContinue();
            };
        }
	}

}
