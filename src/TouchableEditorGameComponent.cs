/// <summary>
/// An editor game component that never posts leaderboards or recordings.
/// </summary>
public class TouchableEditorGameComponent : TouchableGameComponent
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
