/*
 * Shows an instruction label for a boost on the game window stack, placed by device orientation
 * and by whether the boost is used before or during a level. The window closes on the next click
 * that ClickCatcher reports, and Close removes its own subscription so it runs once.
 */
using Match3;
using UnityEngine;

[ScenePrefab]
public class BoostInstructionsUI : UIWindow<BoostInstructionsUI>
{
	[SerializeField] private UILabel _instructionLabel;
	[SerializeField] private Transform _instructionParent;

	public override bool ShouldUseBlur
	{
		get { return false; }
    }


    public static void SetupAndOpen(BoostType boostType, Match3.BoostButton.BoostUsage boostUsage)
    {
        // Setup runs in the first callback, after casting the window from the base type.
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, instructionUI=> 
            {
                ((BoostInstructionsUI)instructionUI).Setup(boostType, boostUsage);
            }, (a)=>{}, () => {});
    }

    private void Close()
    {
        SingletonBehaviour<ClickCatcher>.Instance.OnClick -= this.Close;
        CloseUIWindow();
    }
	
	private void Setup(BoostType boostType, Match3.BoostButton.BoostUsage boostUsage)
	{
        // The enum name completes the localisation key; HAMMER gives
        // BOOST_INSTRUCTION_BODY_HAMMER.
        _instructionLabel.locaKey = "BOOST_INSTRUCTION_BODY_" + boostType;
		Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
		
		if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			if (boostUsage == Match3.BoostButton.BoostUsage.PreGame)
			{
				pos = new Vector3(130.0f, 0.0f, 0.0f);
			}
			else
			{
				pos = new Vector3(202.0f, Defines.CAMERA_HEIGHT * 0.5f - 34.0f, 0.0f);
			}
		}
		else
		{
			if (boostUsage == Match3.BoostButton.BoostUsage.PreGame)
			{
				pos = new Vector3(0.0f, -153.0f, 0.0f);
			}
			else
			{
				// Half a bar height above the bottom edge; with a camera height of 960 and a bar
				// height of 100 this gives y = -430.
				pos = new Vector3(0, -(Defines.CAMERA_HEIGHT * 0.5f) + TopBarWindow.GetBarHeight() / 2.0f );
			}
		}
		
		_instructionParent.localPosition = pos;

        SingletonBehaviour<ClickCatcher>.Instance.OnClick += this.Close;
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
   }
}
