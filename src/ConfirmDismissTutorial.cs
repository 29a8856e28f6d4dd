/*
 * Declares a window type that adds no members of its own.
 */
using UnityEngine;
using Match3;

public class ConfirmDismissTutorial : UIWindow<ConfirmDismissTutorial>
{
}
