/// <summary>
/// Scene-change payload that carries a level description into the game. It has three constructors:
/// level only, a recording component whose own LevelDescription is copied, or a level plus an
/// automated playback component. Whichever component a constructor does not take stays null.
/// </summary>
public class MenuToGameExchangeData : SceneChangeData
{
  public MenuToGameExchangeData(LevelDescription levelDescription)
  {
    this.LevelDescription = levelDescription;
  }

  public MenuToGameExchangeData(RecordingGameComponent recordingGameComponent)
  {
    this.RecordingGameComponent = recordingGameComponent;
    this.LevelDescription = recordingGameComponent.LevelDescription;
  }

  public MenuToGameExchangeData(LevelDescription levelDescription, AutomatedLevelPlaybackComponent automatedLevelPlaybacComponent)
  {
    this.AutomatedLevelPlaybackComponent = automatedLevelPlaybacComponent;
    this.LevelDescription = levelDescription;
  }

  public LevelDescription LevelDescription { get; private set; }

  public RecordingGameComponent RecordingGameComponent { get; private set; }

  public AutomatedLevelPlaybackComponent AutomatedLevelPlaybackComponent { get; private set; }
}
