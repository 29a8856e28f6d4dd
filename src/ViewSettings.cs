/// <summary>
/// How fast gem views move, in tiles a second: falling into place, swapping with a neighbour, and
/// any other move.
/// </summary>
public class ViewSettings : SelfInstantiatingSingleton<ViewSettings>, ISelfInstantiatingSingleton
{
	public float GemFallSpeed { get; private set; }
	public float GemSwapSpeed { get; private set; }
	public float GemDefaultMoveSpeed { get; private set; }

	public ViewSettings()
	{
		GemFallSpeed = 9f;
		GemSwapSpeed = 5f;
		GemDefaultMoveSpeed = 6f;
	}

	public void OnAwake()
	{
	}

	public void OnDestroy()
	{
	}
}
