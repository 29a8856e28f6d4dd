/*
 * Holds the lock tile's turn count, registered for tweaking under "Settings"/"LockTile" when
 * constructed.
 */
using CommonTypes;

public class LockTileSettings
{
	public TweakAutoRegister _tweakAutoRegister;

	public LockTileSettings()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "LockTile");
	}

	[InspectorValue("LockTileCount", "Amount of turns the Air Drop will block the Glumps.", 3)]
	public int LockTileCount
	{ get; private set; }
}
