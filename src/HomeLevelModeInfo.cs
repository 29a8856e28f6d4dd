/*
 * Snapshot of home-mode progress passed around as LevelModeInfo: path index, current and next
 * targets, match count, path cells, blocking gem and tile details and a multi-colour flag. The
 * constructor also derives the moshling cell from the path, and every value is read-only
 * afterwards.
 */
using CommonTypes;
using Match3;
using System.Collections.Generic;

public class HomeLevelModeInfo : LevelModeInfo
{
    public HomeLevelModeInfo(LevelDescription.LevelModeType levelModeType, int pathIndex, int currentTarget, int nextTarget, int numberOfMatches, List<Vector2Int> pathPositions, GemInfo blockingGemInfo, TileInfo blockingTileInfo, bool isMultiColor) : base(levelModeType)
    {
        PathIndex = pathIndex;
        CurrentTarget = currentTarget;
        NextTarget = nextTarget;
        NumberOfMatches = numberOfMatches;
        // The list is stored by reference, not copied, so later edits by the caller show through
        // PathPositions.
        PathPositions = pathPositions;
        BlockingGemInfo = blockingGemInfo;
        BlockingTileInfo = blockingTileInfo;
        IsMultiColor = isMultiColor;
        // The moshling stands on the path cell it has reached.
        if (pathPositions != null && pathIndex >= 0 && pathIndex < pathPositions.Count)
        {
            // With a path of 4 cells, an index of 4 or -1 skips this, leaving MoshlingPosition at
            // the default Vector2Int.
            MoshlingPosition = pathPositions[pathIndex];
        }
    }


    public int PathIndex { get; private set; }
    public int CurrentTarget { get; private set; }
    public int NextTarget { get; private set; }
    public int NumberOfMatches { get; private set; }
    public List<Vector2Int> PathPositions { get; private set; }
    public GemInfo BlockingGemInfo { get; private set; }
    public TileInfo BlockingTileInfo { get; private set; }
    public Vector2Int MoshlingPosition { get; private set; }
    public bool IsMultiColor { get; private set; }
}
