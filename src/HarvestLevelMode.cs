/*
 * Counts down harvest targets, keyed by gem type-and-colour bitmasks, as harvestable gems are
 * removed or replaced, and wins once every target is spent. Each removal maps to a main mask and
 * possibly some extra masks. Each positive target among them drops by one, and each drop emits a
 * level-mode change and a collection event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class HarvestLevelMode : LevelMode
{
    private readonly int _scoreTargets;
    private readonly Dictionary<int,int> _harvestTargets;

    public HarvestLevelMode(Match3.EventHub eventHub, Dictionary<int,int> harvestTargets) : base(eventHub)
    {
        // The dictionary is copied so decrements never alter the caller's. Clone passes the live
        // counts, so a clone starts from the remaining amounts.
        _harvestTargets = new Dictionary<int, int>(harvestTargets);
    }

    public override LevelMode Clone(Match3.BoardState boardState, Match3.EventHub newEventHub)
    {
        return new HarvestLevelMode(newEventHub, _harvestTargets) { GameCompletionState = GameCompletionState };
    }

    public Dictionary<int, int> HarvestTargets
    {
        get
        {
            return _harvestTargets;
        }
    }

    private int RemainingGems
    {
        get
        {
            // Sums all remaining counts. An empty dictionary gives 0, so the first harvest gem
            // event would win.
            return _harvestTargets.Keys.Sum(key=>_harvestTargets[key]);
        }
    }

    public override void OnBoardChangedEvent(Match3.BoardChangedEvent boardChangedEvent)
    {
        Match3.GemReplacedEvent replaceEvent         = boardChangedEvent as Match3.GemReplacedEvent;
        Match3.GemRemovedEvent removedEvent          = boardChangedEvent as Match3.GemRemovedEvent;

        if (removedEvent == null && replaceEvent == null)
            return;

        Match3.GemType removedType                                          = Match3.GemType.NONE;
        Match3.GemColor removedColor                                        = Match3.GemColor.NOT_APPLICABLE;
        CommonTypes.Vector2Int removedPosition                              = new CommonTypes.Vector2Int();

        // A replaced gem's details are taken first. A removal is read only when the event is not a
        // replacement.
        if (replaceEvent != null)
        {
            removedType                                                     = replaceEvent.RemovedGemType;
            removedColor                                                    = replaceEvent.RemovedGemColor;
            removedPosition                                                 = replaceEvent.Position;
        }
        else if (removedEvent != null)
        {
            removedType                                                     = removedEvent.RemovedGemInfo.Type;
            removedColor                                                    = removedEvent.RemovedGemInfo.Color;
            removedPosition                                                 = removedEvent.RemovedGemInfo.Position;
        }

        if(!Match3.GemUtils.IsHarvestGemType(removedType))
            return;

        // -1 marks that no main mask applies, as for the nuke types and any type not in the
        // switch. Those check only extra masks or none.
        int maskToCheck = -1;

        List<int> additionalMasksToCheck = new List<int>();

        switch (removedType)
        {
            //normal desktroyed 
            case Match3.GemType.NORMAL:
                maskToCheck = Match3.GemUtils.GetGemTypeBitMask(removedType, removedColor);
                break;
            //clearer with normal
            case Match3.GemType.HORIZONTAL_CLEARER:
            case Match3.GemType.VERTICAL_CLEARER:
                maskToCheck = Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.NORMAL, removedColor);
                // A horizontal or vertical clearer counts toward the normal target of its colour
                // and also toward both clearer targets, which use RANDOM_COLOR so any colour
                // matches. Example: a red horizontal clearer with targets normal red 3, horizontal
                // 1 and vertical 1 leaves 2, 0 and 0.
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.HORIZONTAL_CLEARER, Match3.GemColor.RANDOM_COLOR));
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.VERTICAL_CLEARER, Match3.GemColor.RANDOM_COLOR));
                break;
            case Match3.GemType.CROSS_CLEARER:
                maskToCheck = Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.NORMAL, removedColor);
                // A cross clearer also checks its own mask with its actual colour, so one removal
                // can lower up to four targets.
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(removedType, removedColor));
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.HORIZONTAL_CLEARER, Match3.GemColor.RANDOM_COLOR));
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.VERTICAL_CLEARER, Match3.GemColor.RANDOM_COLOR));
                break;
            case Match3.GemType.AREA:
            case Match3.GemType.SUPER_AREA:
            case Match3.GemType.NUKE_ROWCOL:
            case Match3.GemType.AREA_NUKE:
                maskToCheck = Match3.GemUtils.GetGemTypeBitMask(Match3.GemType.NORMAL, removedColor);
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(removedType, Match3.GemColor.RANDOM_COLOR));
                break;
            case Match3.GemType.NUKE:
            case Match3.GemType.SUPER_NUKE:
                additionalMasksToCheck.Add(Match3.GemUtils.GetGemTypeBitMask(removedType, Match3.GemColor.RANDOM_COLOR));
                break;
        }

        // Targets already at zero are skipped, so counts never go below zero here.
        if(maskToCheck != -1 && _harvestTargets.ContainsKey(maskToCheck) && _harvestTargets[maskToCheck] > 0)
        {
            _harvestTargets[maskToCheck]--;
            LevelModeChanged();
            EventHub.EmitEventAndEndFrame(new Match3.HarvestGemCollectedEvent(removedType, removedColor, removedPosition) ,2);
        }

        foreach (int mask in additionalMasksToCheck)
        {
            if (_harvestTargets.ContainsKey(mask) && _harvestTargets[mask] > 0)
            {
                _harvestTargets[mask]--;
                LevelModeChanged();
                EventHub.EmitEventAndEndFrame(new Match3.HarvestGemCollectedEvent(removedType, removedColor, removedPosition),2);
            }
        }

        // Runs after every harvest gem event, even when no target was lowered.
        if(RemainingGems <= 0)
            PlayerWon();
    }

    public override Match3.LevelModeInfo GetLevelModeInfo()
    {
        return new Match3.HarvestLevelModeInfo(_harvestTargets, LevelModeType, RemainingGems);
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.Harvest; }
    }
}
