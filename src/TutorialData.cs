/*
 * Describes one tutorial: the level and trigger it belongs to, an optional minimum level, and an
 * ordered list of stages. Its properties have only private setters and carry InspectorValue
 * attributes. The constructor hands the instance to a TweakAutoRegister under the "Tutorials"
 * category with the given name. ToString builds a multi-line summary for logging.
 */
using System.Collections.Generic;
using System.Text;
using System;
 
public class TutorialData
{
    /// <summary>
    /// TutorialManager stores completion as the level id plus the integer value of a trigger, so
    /// reordering or inserting members here changes the meaning of keys already saved.
    /// </summary>
    public enum TutorialDataTrigger
    {
        NONE,
        BEFORE_LEVEL_INTRO,
        AFTER_LEVEL_INTRO,
        DUG_TO_LAST_LEVEL,
        MOSHLING_COLLECTION_OPENED,
        MOSHLING_INSPECTOR_CLOSED,
        OPEN_PRE_LEVEL_UI,
        OPEN_LEVEL_RESULT_UI,
        WORLD_MAP_ISLAND_REACHED,
    }
 
    [InspectorValue("Level", "The level that this tutorial Data runs on.")]
    public string Level { get; private set; }
 
    [InspectorValue("MinimumLevel", "Something that Sam did")]
    public string MinimumLevel { get; private set; }
 
    [InspectorValue("DataTrigger", "What triggers this tutorial")]
    public TutorialDataTrigger DataTrigger
    {
        get { return dataTrigger; }
        private set { dataTrigger = value; }
    }
    private TutorialDataTrigger dataTrigger;
 
    [InspectorValue("TutorialStages", "All the stages etc.")]
    public List<TutorialStageData> TutorialStages
    {
        get { return tutorialStages; }
        private set { tutorialStages = value; }
    }
    public List<TutorialStageData> tutorialStages = new List<TutorialStageData>();
 
    public TweakAutoRegister _tweakAutoRegister;
 
    public TutorialData(string tutorialDataName)
    {
        _tweakAutoRegister = new TweakAutoRegister(this, "Tutorials", tutorialDataName);
    }
 
    /// <summary>
    /// Lists each stage on its own indented line. The minimum level line appears only when that
    /// value is non-empty.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine(string.Format("[TutorialData] \n Level = {0}, \n TriggerPoint = {1}", Level, DataTrigger));
 
        if (!string.IsNullOrEmpty(MinimumLevel))
        {
            builder.AppendLine(string.Format(" MinimumLevel = {0} ", MinimumLevel));
        }
 
        builder.AppendLine(string.Format(" Stages({0}): ", TutorialStages.Count));
        foreach (TutorialStageData stage in TutorialStages)
        {
            builder.AppendLine("  " + stage.ToString());
        }
        return string.Format(builder.ToString());
    }
 
    /// <summary>
    /// Built once for the type. TutorialManager walks it to mark every trigger of a level as
    /// complete.
    /// </summary>
    private static TutorialDataTrigger[] _triggerValues = (TutorialDataTrigger[])Enum.GetValues(typeof(TutorialDataTrigger));
    public static TutorialDataTrigger[] TriggerValues
    {
        get { return _triggerValues; }
    }
}
