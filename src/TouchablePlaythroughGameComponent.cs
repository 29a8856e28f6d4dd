/*
 * Keeps all inherited touch handling but turns off leaderboard and recording posting.
 */
using UnityEngine;

public class TouchablePlaythroughGameComponent : TouchableGameComponent
{
	public override bool ShouldPostLeaderboard()
	{
		return false;
	}
	
	public override bool ShouldPostRecording()
	{
		return false;
	}
}
