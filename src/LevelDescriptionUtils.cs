/// <summary>
/// Builds the node for a map id: a gate for ids naming a gate, otherwise a level (from the cloud
/// levels when data for it is there, else the core levels).
/// </summary>
public static class LevelDescriptionUtils
{
    public static LevelNode ConstructCorrectLevelDescription(string levelId)
    {
        if (levelId.Contains("Gate"))
        {
            return new GateDescriptionNode(levelId, LevelNode.LevelCategory.Core);
        }

        LevelNode.LevelCategory category = LevelNode.LevelCategory.Core;
        if (TweakSystem.Instance.DataIsAvailableForObject(levelId, "CloudLevels"))
        {
            category = LevelNode.LevelCategory.Cloud;
        }
        return new LevelDescription(levelId, category);
    }
}
