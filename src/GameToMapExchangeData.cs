/// <summary>
/// Scene-change payload holding a level description and one of four reasons for leaving (quit, won,
/// lost, retry from settings). Both are set once by the constructor and are read-only from outside.
/// </summary>
public class GameToMapExchangeData : SceneChangeData
{
  public GameToMapExchangeData(GameToMapExchangeData.ReasonForChange reasonForChange, LevelDescription levelDescription)
  {
    this.Reason = reasonForChange;
    this.LevelDescription = levelDescription;
  }

  public GameToMapExchangeData.ReasonForChange Reason { get; private set; }

  public LevelDescription LevelDescription { get; private set; }

  public enum ReasonForChange
  {
    quit,
    won,
    lost,
    retry_from_settings,
  }
}
