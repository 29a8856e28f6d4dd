/*
 * Holds the results of one tried move, which the level evaluators compare. These are a win flag
 * and counters such as score, tile damage, removed rocks and targets, drop distance and super
 * merge figures. It also holds the board states before and after the move, the move's position and
 * destination, and a Parent attempt.
 */
using UnityEngine;
using System.Collections.Generic;

public class MatchAttempt
{
    public int TotalScore { get; set; }
    public int DamageDoneToTile { get; set; }
    public int NumberOfRemovedRocks { get; set; }
	public int NumberOfRemovedTargets { get; set; }
	public int DroppableDeltaY { get; set; }
    public int SuperMergeMatchScore { get; set; }
    public int NumberOfSuperMergeGemsSpawned { get; set; }
	
	public Match3.Game OriginalGame { get; set; }
    public Match3.Game Resultantgame { get; set; }
    public CommonTypes.Vector2Int MatchPosition { get; set; }
    public CommonTypes.Vector2Int MatchDestination { get; set; }
	public MatchAttempt Parent { get; set; }
    public List<Match3.ModelChangedEvent> ModelChangedEvents { get; set; }
	
    public bool WonGame { get; set; }
}
