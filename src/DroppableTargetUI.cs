/*
 * Lays out the drop-level targets for the HUD. Each positive item target fills the next slot in a
 * 1-, 2- or 3-slot group, and an optional moshling takes one unit from the first target and adds a
 * slot of its own. DroppableRemainingChanged refreshes the slots in the same order that Setup
 * filled them.
 */
using Match3;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DroppableTargetUI : MonoBehaviour 
{
    public DroppableTargetElement _TemplateElement;

    public GameObject _Targets1Parent;
    public GameObject _Targets2Parent;
    public GameObject _Targets3Parent;

    public List<DroppableTargetElement> _Targets1;
    public List<DroppableTargetElement> _Targets2;
    public List<DroppableTargetElement> _Targets3;

    private List<DroppableTargetElement> _targetElements = new List<DroppableTargetElement>();
    private DropLevelModeInfo _dropLevelModeInfo;
    /// <summary>
    /// A copy of the level's item targets, reduced by one at index 0 when a moshling is present.
    /// Setup and the update method both skip the same non-positive entries.
    /// </summary>
    private int[] _targets;
    private bool _hasMoshling;

    /// <summary>
    /// Counts other than 1 to 3 return null, for GetTargetParent as well.
    /// </summary>
    private List<DroppableTargetElement> GetTargets(int count)
    {
        switch(count)
        {
            case 1:
                return _Targets1;
            case 2:
                return _Targets2;
            case 3:
                return _Targets3;
            default:
                return null;
        }
    }

    private GameObject GetTargetParent(int count)
    {
        switch (count)
        {
            case 1:
                return _Targets1Parent;
            case 2:
                return _Targets2Parent;
            case 3:
                return _Targets3Parent;
            default:
                return null;
        }
    }

    public void Setup(DropLevelModeInfo dropLevelModeInfo, Moshling moshling)
    {
        Cleanup();
        _hasMoshling = (moshling != null);
        _Targets1Parent.SetActive(false);
        _Targets2Parent.SetActive(false);
        _Targets3Parent.SetActive(false);

        int[] targetItems = dropLevelModeInfo.ItemTargets;

        // Cloning the int array keeps the decrement below from changing the level info's own
        // ItemTargets.
        _targets = (int[])targetItems.Clone();
        
        bool moshlingTarget = false;
        if(_hasMoshling)
        {
            _targets[0]--;
            moshlingTarget = true;
        }

        // For example, ItemTargets {3,0,2} with a moshling become {2,0,2}. That gives 2 positive
        // targets plus 1 moshling slot, so the 3-slot group is used.
        int droppableTarget = _targets.Count(t => t > 0);
        if (moshlingTarget) droppableTarget++;

        var targetList = GetTargets(droppableTarget);
        GameObject targetParent = GetTargetParent(droppableTarget);

        targetParent.SetActive(true);

        int index = 0;
        int position = -1;
        foreach (int target in _targets)
        {
            position++;
            if (target <= 0)
                continue;

            // Elements are filled in order using a running index, while the target's own position
            // is used to look up the droppable type.
            DroppableTargetElement element = targetList[index];
            _targetElements.Add(element);

            element.Setup(target, GemUtils.GemSpriteName(
                DropModeGemSpawner.GetDroppableType(position),
                GemColor.NOT_APPLICABLE,
                UnityEngine.Random.value));
            
            index++;
        }

        if(_hasMoshling)
        {
            // The moshling always takes the slot after the last item target; in the {2,0,2}
            // example that is list entry 2.
            DroppableTargetElement moshlingElement = targetList[index];
            _targetElements.Add(moshlingElement);

            moshlingElement.SetupForMoshling(1, moshling.AssetName);
        }

        targetParent.SetActive(true);
    }

    public void Cleanup()
    {
        // Only the element list and the groups are reset; the elements keep their last icons and
        // labels until they are set up again.
        _targetElements.Clear();
        
        _Targets1Parent.SetActive(false);
        _Targets2Parent.SetActive(false);
        _Targets3Parent.SetActive(false);
    }

    public void DroppableRemainingChanged(DropLevelModeInfo dropLevelModeInfo)
    {
        int[] dropsAchieved = dropLevelModeInfo.ItemsDropped;
        int moshlingDropped = 0;
        if(_hasMoshling)
        {
            // Sums targets minus drops over all positions using the level's original targets, so
            // the moshling counts as dropped only when every item target is fully met.
            var totalRemaining = dropsAchieved.Select((t, i) => dropLevelModeInfo.ItemTargets[i] - dropLevelModeInfo.ItemsDropped[i]).Sum();

            if (totalRemaining == 0)
            {
                // Once everything is met, each slot shows full against the reduced targets and the
                // moshling shows 1/1. For example, ItemTargets {3} show 2/2 with 0/1 after two
                // drops, and 2/2 with 1/1 after three.
                dropsAchieved = _targets;
                moshlingDropped = 1;
            }
        }

        // Elements were filled in Setup for positive targets only, in order, then the moshling.
        int index = 0;
        // The bounds stop the loop at the shortest of the targets, the drops and the filled
        // elements.
        for(int i = 0 ; i < _targets.Length && i < dropsAchieved.Length && index < _targetElements.Count ; i ++)
        {
            if(_targets[i] <= 0)
               continue;

            _targetElements[index].UpdateValue(dropsAchieved[i], _targets[i]);
            index++;
        }

        if(_hasMoshling && index < _targetElements.Count)
            _targetElements[index].UpdateValue(moshlingDropped, 1);
    }
}
