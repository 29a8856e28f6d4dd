using UnityEngine;
using QAAutomation.Helpers.FakeInput;

public class DooberTest : MonoBehaviour
{

	public enum DooberType
	{
		BEAN,
		GEM
	}

	public DooberType dooberType;
	public Vector2 startPos = new Vector2(0,0);
	public Vector2 endPos = new Vector2(0,340);

	// Use this for initialization
	void Start()
	{
	}

	void InitialisationComplete()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		// FakeInput is read instead of Input so that automated tests can trigger it.
		if (FakeInput.GetMouseButtonUp(0))
		{
			// Each mouse-button release plays one reward animation between the configured points.
			switch(dooberType)
			{
				case DooberType.BEAN:
					Doober.ShowBeanDoober(startPos, endPos, null);
					break;
				case DooberType.GEM:
					Doober.ShowGemDoober(startPos, endPos, null);
					break;
			}//switch
		}//if
	}//end
}//end
