/// <summary>
/// Holds the per-mode thresholds that the fail-message classes compare against, exposed as
/// read-only properties over private fields. A remaining amount above a threshold selects the plain
/// fail message, while one at or below it selects a progress message; for example, 2000 score
/// points left with the default of 2000 still shows progress. The fields carry InspectorValue
/// attributes, and OnAwake creates a TweakAutoRegister for this instance under a Settings entry,
/// stored in a static field.
/// </summary>
public class LevelFailedMessageConfig : SelfInstantiatingSingleton<LevelFailedMessageConfig>, ISelfInstantiatingSingleton
{
	[InspectorValue("_homeStepsThreshold", "The number of steps away from the door below which the progress message is shown")]
	private int _homeStepsThreshold = 5;
	
	[InspectorValue("_clearGoopThreshold", "The amount of clearable goop left over below which the progress message is shown")]
	private int _clearGoopThreshold = 10;
	
	[InspectorValue("_mergeMatchThreshold", "The number of merges required to win below which the progress message is shown")]
	private int _mergeMatchThreshold = 3;
		
	[InspectorValue("_digDistanceThreshold", "The number of tiles that must be cleared to get to the Moshling below which the progress message is shown")]
	private int _digDistanceThreshold = 10;
	
	[InspectorValue("_bossGemsThreshold", "The number of gems to collect in boss mode below which the progress message is shown")]
	private int _bossGemsThreshold = 9;
	
	[InspectorValue("_scoreThreshold", "The score remaining below which the progress message is shown")]
    private int _scoreThreshold = 2000;
	
	protected static TweakAutoRegister _tweakAutoRegister = null;
	
	public void OnAwake()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "LevelFailedMessageConfig");
	}
	
	public void OnDestroy()
	{
	}	
	
	public int HomeStepsThreshold
	{
		get { return _homeStepsThreshold; }
	}
	
	public int ClearGoopThreshold
	{
		get { return _clearGoopThreshold; }
	}
	
	public int MergeMatchThreshold
	{
		get { return _mergeMatchThreshold; }
	}
	
	public int DigDistanceThreshold
	{
		get { return _digDistanceThreshold; }
	}
	
	public int BossGemsThreshold
	{
		get { return _bossGemsThreshold; }
	}
	
	public int ScoreThreshold
    {
        get { return _scoreThreshold; }
    }
}
