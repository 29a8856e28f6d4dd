/*
 * Shows a boost hint when a swap creates a glump in a cell directly beside the moshling. Entering
 * Home mode stores the moshling's cell, and each later glump-creating swap is checked against that
 * stored cell.
 */
using UnityEngine;
using System;

public class GlumpProximityBoostHintTrigger : BoostHintTrigger
{
    /// <summary>
    /// Written only on entering Home mode and read by every later swap check.
    /// </summary>
    private CommonTypes.Vector2Int _moshlingPosition;

    //------------------------------------------------------------------------------

    public GlumpProximityBoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHintHudui)
        : base(boostHint, boostHintHudui) { }

    //------------------------------------------------------------------------------

    public override void OnModelChangedEventViewed(Match3.ModelChangedEvent modelChangedEvent)
    {
        if (modelChangedEvent is Match3.GemSwapEvent)
            ProcessGemSwapEvent((Match3.GemSwapEvent)modelChangedEvent);
        if (modelChangedEvent is Match3.LevelModeChangedEvent)
            ProcessLevelModeChangedEvent((Match3.LevelModeChangedEvent)modelChangedEvent);
    }

    //------------------------------------------------------------------------------

    private void ProcessLevelModeChangedEvent(Match3.LevelModeChangedEvent levelModeChangedEvent)
    {
        if (levelModeChangedEvent.LevelModeType == LevelDescription.LevelModeType.Home)
        {
            // Assumes Home mode always carries HomeLevelModeInfo; any other info type makes this
            // cast throw.
            HomeLevelModeInfo info = (HomeLevelModeInfo)levelModeChangedEvent.LevelModeInfo;
            _moshlingPosition = info.MoshlingPosition;
        }
    }

    //------------------------------------------------------------------------------

    private void ProcessGemSwapEvent(Match3.GemSwapEvent gemSwapEvent)
    {
        // Check that we have created a glump
        if (gemSwapEvent.MainGemInfo.Type == Match3.GemType.GLUMP)
        {
            CommonTypes.Vector2Int pos = gemSwapEvent.MainGemInfo.Position;

            // Check that the glump is adjacent to the moshling.
            if (pos.x == _moshlingPosition.x)
            {
                // Example: a glump at (3,4) with the moshling at (3,5) matches, while a diagonal
                // (4,5) fails both blocks.
                if (pos.y - 1 == _moshlingPosition.y || pos.y + 1 == _moshlingPosition.y)
                    TryShowHint();
            }
            
            // An adjacent cell can't share both row and column with the moshling, so at most one
            // TryShowHint runs per swap.
            if (pos.y == _moshlingPosition.y)
            {
                if (pos.x - 1 == _moshlingPosition.x || pos.x + 1 == _moshlingPosition.x)
                    TryShowHint();
            }
        }
    }
}
