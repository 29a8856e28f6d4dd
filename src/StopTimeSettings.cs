/// <summary>
/// Holds the stop-time boost's TimeToAdd and, when constructed, registers itself with
/// TweakAutoRegister under the "Settings" and "StopTime" names; the property's setter is private,
/// so no other class's code assigns it.
/// </summary>
public class StopTimeSettings
{
    public TweakAutoRegister _TweakAutoRegister;

    [InspectorValueAttribute("TimeToAdd", 
                               "Time added when boost is used")]
    public float TimeToAdd { get; private set; }

    public StopTimeSettings()
    {
        this._TweakAutoRegister = new TweakAutoRegister(this, "Settings", "StopTime");
    }
}
