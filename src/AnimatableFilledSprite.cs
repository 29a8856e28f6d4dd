using UnityEngine;

// primarily for animation tooling--this lets you animate a sprite to be "filled" over time! 
public class AnimatableFilledSprite : MonoBehaviour {
	
	private UISprite _targetComponent; 

	[Range(0f, 1f)]
	public float fillAmount = 1f;
	

	private void Awake() { 
		_targetComponent = GetComponent<UISprite>();
	}

	// Update is called once per frame
	void Update () {
		_targetComponent.fillAmount = fillAmount; 
	}
}
