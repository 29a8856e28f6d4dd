/*
 * A window with no setup or buttons of its own. Show opens it on the game window stack with empty
 * callbacks, and it transitions in and out using the window stack's default landscape animations.
 */
using UnityEngine;

[ScenePrefab]
public class PurchasingWaitPopup : UIWindow<PurchasingWaitPopup>
{
    public static void Show()
    {
        PurchasingWaitPopup.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, (purchasingWaitPopup) =>
        {
        },
        (a) => {},
        () => {});
    }

    public override UIAnimation TransitionIn()
    {
        return SingletonBehaviour<WindowStackController>.Instance._DefaultLandscapeTransitionIn;
    }

    public override UIAnimation TransitionOut()
    {
        return SingletonBehaviour<WindowStackController>.Instance._DefaultLandscapeTransitionOut;
    }
}
