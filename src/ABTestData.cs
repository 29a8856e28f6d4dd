/// <summary>
/// Holds the UseNewLevelResultsFlow switch, exposed through InspectorValue; Awake registers it with
/// TweakAutoRegister under "Settings"/"ABTestData", then signals Ready.
/// </summary>
public class ABTestData : DependableSingleton<ABTestData> {
    public ABTestData() {
    }
    public TweakAutoRegister _TweakAutoRegister;
    [InspectorValue("UseNewLevelResultsFlow", "Use the new level results flow")]
    public bool UseNewLevelResultsFlow {
        get;
        set;
    }

    protected override void Awake() {
        base.Awake();

        _TweakAutoRegister = new TweakAutoRegister(this, "Settings", "ABTestData");

        Ready();
    }
}
