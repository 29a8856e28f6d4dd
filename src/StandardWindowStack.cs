/*
 * A window stack whose first pushed window gets depth 100, changing nothing else.
 */
using UnityEngine;

public class StandardWindowStack : UIWindowStack
{
	protected override int GetStartingTopWindowDepth()
	{
		return 100;
	}
}
