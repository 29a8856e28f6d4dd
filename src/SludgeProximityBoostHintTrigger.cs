/*
 * Shows a boost hint when creep invasion removes a gem next to the moshling. Level mode changes
 * for Home, Drop and Dig levels record the moshling's cell, and each later creep removal is
 * checked against that cell.
 */
using Match3;

public class SludgeProximityBoostHintTrigger : BoostHintTrigger
{
	/// <summary>
	/// Moshling cell from the last Home, Drop or Dig mode change; an x below zero skips the
	/// adjacency checks.
	/// </summary>
	private CommonTypes.Vector2Int _moshlingPosition;

	public SludgeProximityBoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHintHudui) : base(boostHint, boostHintHudui)
	{
	}

	public override void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
	{
		if (modelChangedEvent is GemRemovedEvent)
		{
			ProcessGemRemovedEvent((GemRemovedEvent)modelChangedEvent);
		}
		if (modelChangedEvent is LevelModeChangedEvent)
		{
			ProcessLevelModeChangedEvent((LevelModeChangedEvent)modelChangedEvent);
		}
	}

	private void ProcessGemRemovedEvent(GemRemovedEvent gemRemovedEvent)
	{
		// Only creep-invasion removals count.
		if (gemRemovedEvent.Cause != GemRemovedEvent.CauseOfRemoval.CreepInvasion || _moshlingPosition.x < 0)
		{
			return;
		}
		CommonTypes.Vector2Int gemPosition = gemRemovedEvent.GemPosition;
		// With the moshling at (3,5), a gem at (3,4) or (3,6) triggers here, and (4,5) triggers
		// below; diagonal (4,4) triggers neither.
		if (gemPosition.x == _moshlingPosition.x)
		{
			int y = gemPosition.y;
			CommonTypes.Vector2Int moshlingPosition = _moshlingPosition;
			if (y - 1 == moshlingPosition.y || y + 1 == moshlingPosition.y)
			{
				TryShowHint();
			}
		}
		// Both checks can't match together, since that would be the moshling's own cell.
		if (gemPosition.y != _moshlingPosition.y)
		{
			return;
		}
		int x = gemPosition.x;
		CommonTypes.Vector2Int moshlingPosition2 = _moshlingPosition;
		if (x - 1 == moshlingPosition2.x || x + 1 == moshlingPosition2.x)
		{
			TryShowHint();
		}
	}

	private void ProcessLevelModeChangedEvent(LevelModeChangedEvent levelModeChangedEvent)
	{
		// Other mode types keep the previously stored position.
		if (levelModeChangedEvent.LevelModeType == LevelDescription.LevelModeType.Home)
		{
			HomeLevelModeInfo homeLevelModeInfo = (HomeLevelModeInfo)levelModeChangedEvent.LevelModeInfo;
			_moshlingPosition = homeLevelModeInfo.MoshlingPosition;
		}
		if (levelModeChangedEvent.LevelModeType == LevelDescription.LevelModeType.Drop)
		{
			DropLevelModeInfo dropLevelModeInfo = (DropLevelModeInfo)levelModeChangedEvent.LevelModeInfo;
			_moshlingPosition = dropLevelModeInfo.MoshlingPosition;
		}
		if (levelModeChangedEvent.LevelModeType == LevelDescription.LevelModeType.Dig)
		{
			DigLevelModeInfo digLevelModeInfo = (DigLevelModeInfo)levelModeChangedEvent.LevelModeInfo;
			_moshlingPosition = digLevelModeInfo.MoshlingPosition;
		}
	}
}
