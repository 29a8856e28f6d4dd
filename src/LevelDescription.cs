/*
 * Describes one match-3 level: its mode and limiter, board size and tile layout, starting gems,
 * spawn weights, targets for each mode, boss attack weights and rewards. Each member's
 * InspectorValue attribute repeats the member's exact name as its first argument. The member types
 * are enums, numbers, strings, bools, arrays, lists and dictionaries, plus the small structs
 * Size2DInt and Vector2Int.
 */
using System.Collections.Generic;
using CommonTypes;
using Match3;

/// <summary>
/// A level's data. Levels are tweak data ("Levels" category, Config/Levels/&lt;id&gt;.bytes):
/// constructing with an id registers the object with TweakSystem, which applies the stored
/// values, keyed by the member names below, under "LevelDescription". The parameterless
/// constructor keeps the defaults (tests and tools set the members directly). The defaults are
/// member initialisers because the data is applied inside the base constructor.
/// </summary>
public class LevelDescription : LevelNode
{
    /// <summary>
    /// Members take the numbers 0 to 6 in declaration order. Reordering them changes what a stored
    /// number means, and renaming one changes which stored name matches it.
    /// </summary>
    public enum LevelModeType
    {
        Score,
        Harvest,
        Drop,
        Clear,
        Dig,
        SuperMerge,
        Home
    }

    /// <summary>
    /// Null here is an enum member with the value 0, not a null reference; it is the choice for a
    /// level with no limit.
    /// </summary>
    public enum LevelLimiterType
    {
        Null,
        Turns,
        Time
    }

    public LevelDescription()
    {
    }

    public LevelDescription(string uniqueLevelName, LevelCategory levelCategory)
        : base(uniqueLevelName, levelCategory)
    {
    }

    [InspectorValue("LevelMode", "Game mode: what the player must do to win")]
    public LevelModeType LevelMode { get; set; } = LevelModeType.Score;

    [InspectorValue("LimiterType", "What limits the level: turns, time or nothing")]
    public LevelLimiterType LimiterType { get; set; } = LevelLimiterType.Turns;

    /// <summary>
    /// With the default Turns limiter this is 20 moves; under Time the same value counts seconds,
    /// which is why it is a float.
    /// </summary>
    [InspectorValue("LimiterValue", "Turns or seconds allowed")]
    public float LimiterValue { get; set; } = 20f;

    /// <summary>
    /// LevelTileData must hold width times height entries for this size; the defaults agree, with
    /// 81 cells for 9 by 9.
    /// </summary>
    [InspectorValue("LevelSize", "Board width and height in tiles")]
    public Size2DInt LevelSize { get; set; } = new Size2DInt(9, 9);

    /// <summary>
    /// Cells are stored row by row: on a 9-wide board the cell at x 2, y 1 is entry 1 * 9 + 2 = 11.
    /// </summary>
    [InspectorValue("LevelTileData", "TileType flags per cell, index y * width + x")]
    public int[] LevelTileData { get; set; } = StandardTileData(9, 9);

    /// <summary>
    /// Packing example: gem type 2 with colour 3 is (2 &lt;&lt; 4) | 3 = 35, and 35 &gt;&gt; 4 and
    /// 35 &amp; 15 give the two parts back, so a colour must fit in the low four bits. Null means
    /// no starting gems are given.
    /// </summary>
    [InspectorValue("GemData", "Starting gem per cell as (GemType << 4) | GemColor; 0 = random fill; may be absent")]
    public int[] GemData { get; set; } = null;

    [InspectorValue("MinVisibleBounds", "First visible cell (inclusive); negative = whole board")]
    public Vector2Int MinVisibleBounds { get; set; } = new Vector2Int(-1, -1);

    [InspectorValue("MaxVisibleBounds", "Last visible cell (inclusive); negative = whole board")]
    public Vector2Int MaxVisibleBounds { get; set; } = new Vector2Int(-1, -1);

    [InspectorValue("PlayerCount", "Players taking turns (at least 1)")]
    public int PlayerCount { get; set; } = 1;

    [InspectorValue("RandomSeed", "Fixed random seed; 0 = seed given by the caller")]
    public int RandomSeed { get; set; } = 0;

    [InspectorValue("NumberOfGemColoursAvalable", "Gem colours in play, 1 to 6")]
    public int NumberOfGemColoursAvalable { get; set; } = 5;

    /// <summary>
    /// Example with a weight of 100 and colour thresholds {10, 30, 50, 70, 85, 95}: a roll of 40
    /// falls in the range that starts at 30, the second, giving COLOR_2. A roll of 5 is at or below
    /// 10 and gives a random colour.
    /// </summary>
    [InspectorValue("AccumulateSpawnWeight", "Scale of the spawn roll; 0 = every spawn is a random colour")]
    public float AccumulateSpawnWeight { get; set; } = 0f;

    [InspectorValue("ColorGemsSpawnWeightRanges", "Ascending lower thresholds of COLOR_1..COLOR_6 spawns; rolls at or below [0] give a random colour")]
    public float[] ColorGemsSpawnWeightRanges { get; set; } = new float[6];

    /// <summary>
    /// For the thresholds above, {96, 98, 99} would give one-life unmatchables for rolls from 96,
    /// two-life from 98 and three-life from 99.
    /// </summary>
    [InspectorValue("UnnmatchableGemsSpawnWeightRanges", "Ascending lower thresholds of 1, 2 and 3 life unmatchable spawns, above the colour ranges")]
    public float[] UnnmatchableGemsSpawnWeightRanges { get; set; } = new float[3];

    [InspectorValue("ChanceOfDroppableSpawn", "Drop mode: chance that a spawn tries a droppable")]
    public float ChanceOfDroppableSpawn { get; set; } = 0f;

    /// <summary>
    /// The three entries of each Drop-mode array are indexed by droppable kind, so index 1 in
    /// MaxDroppables, DroppableTargets and InitialDroppables refers to the same kind.
    /// </summary>
    [InspectorValue("MaxDroppables", "Drop mode: most droppables of each kind on the board at once")]
    public int[] MaxDroppables { get; set; } = new int[3];

    [InspectorValue("DroppableTargets", "Drop mode: droppables of each kind to collect")]
    public int[] DroppableTargets { get; set; } = new int[3];

    [InspectorValue("InitialDroppables", "Drop mode: droppables of each kind placed at the start")]
    public int[] InitialDroppables { get; set; } = new int[3];

    [InspectorValue("SuperMergeSpawnChance", "Super merge mode: chance that a spawn is a small super merge piece")]
    public float SuperMergeSpawnChance { get; set; } = 0.1f;

    [InspectorValue("GlumpSpawnChance", "Chance per turn that a glump spawner gets ready to spawn")]
    public float GlumpSpawnChance { get; set; } = 0f;

    /// <summary>
    /// The four life weights are relative to one another: weights 1, 1, 2 and 0 give one, two and
    /// three lives a quarter, a quarter and a half of glump spawns. The defaults make every glump
    /// one-life.
    /// </summary>
    [InspectorValue("OneLifeSpawnWeight", "Weight of spawning a glump with one life")]
    public float OneLifeSpawnWeight { get; set; } = 1f;

    [InspectorValue("TwoLifeSpawnWeight", "Weight of spawning a glump with two lives")]
    public float TwoLifeSpawnWeight { get; set; } = 0f;

    [InspectorValue("ThreeLifeSpawnWeight", "Weight of spawning a glump with three lives")]
    public float ThreeLifeSpawnWeight { get; set; } = 0f;

    [InspectorValue("FourLifeSpawnWeight", "Weight of spawning a glump with four lives")]
    public float FourLifeSpawnWeight { get; set; } = 0f;

    [InspectorValue("PathPositions", "Home mode: the moshling's path, start first, treehouse last")]
    public List<Vector2Int> PathPositions { get; set; } = new List<Vector2Int>();

    [InspectorValue("ConveyorBeltPositions", "Conveyor belt cells in the order gems travel")]
    public List<Vector2Int> ConveyorBeltPositions { get; set; } = new List<Vector2Int>();

    [InspectorValue("Portals", "Portals as [entrance, exit]; -1 = unset")]
    public List<Vector2Int[]> Portals { get; set; } = new List<Vector2Int[]>();

    [InspectorValue("PathTargetsKeyedByMask", "Home mode: per path step, the gem mask to match first, then its details")]
    public List<List<int>> PathTargetsKeyedByMask { get; set; } = new List<List<int>>();

    [InspectorValue("IsMultiColor", "Home mode: any colour moves the moshling")]
    public bool IsMultiColor { get; set; } = false;

    [InspectorValue("HarvestTargetsKeyedByMask", "Harvest mode: gem mask to number to collect")]
    public Dictionary<int, int> HarvestTargetsKeyedByMask { get; set; } = new Dictionary<int, int>();

    [InspectorValue("ScoreTarget", "Score mode: score that wins")]
    public int ScoreTarget { get; set; } = 1000;

    /// <summary>
    /// The boundaries ascend: with the defaults any score from 0 earns one star, 2500 earns two and
    /// 4000 or more earns three.
    /// </summary>
    [InspectorValue("ScoreStarBoundaries", "Scores for one, two and three stars")]
    public int[] ScoreStarBoundaries { get; set; } = new int[] { 0, 2000, 4000 };

    [InspectorValue("IsBossBattle", "A boss attacks after every turn")]
    public bool IsBossBattle { get; set; } = false;

    /// <summary>
    /// The attack weights are relative to one another: with Swap1 at 3, Freeze1 at 1 and the rest
    /// at 0, three attacks in four are single swaps on average.
    /// </summary>
    [InspectorValue("BossModeDestroyRandomGemProbability", "Boss: weight of this attack")]
    public int BossModeDestroyRandomGemProbability { get; set; } = 0;

    [InspectorValue("BossModeDestroyHarvestGemProbability", "Boss: weight of this attack")]
    public int BossModeDestroyHarvestGemProbability { get; set; } = 0;

    [InspectorValue("BossModeFreeze1HarvestGemProbability", "Boss: weight of this attack")]
    public int BossModeFreeze1HarvestGemProbability { get; set; } = 0;

    [InspectorValue("BossModeFreeze2HarvestGemsProbability", "Boss: weight of this attack")]
    public int BossModeFreeze2HarvestGemsProbability { get; set; } = 0;

    [InspectorValue("BossModeFreeze3HarvestGemsProbability", "Boss: weight of this attack")]
    public int BossModeFreeze3HarvestGemsProbability { get; set; } = 0;

    [InspectorValue("BossModeStoneGem1LifeProbability", "Boss: weight of this attack")]
    public int BossModeStoneGem1LifeProbability { get; set; } = 0;

    [InspectorValue("BossModeStoneGem3LivesProbability", "Boss: weight of this attack")]
    public int BossModeStoneGem3LivesProbability { get; set; } = 0;

    [InspectorValue("BossModeStoneGem5LivesProbability", "Boss: weight of this attack")]
    public int BossModeStoneGem5LivesProbability { get; set; } = 0;

    [InspectorValue("BossModeSwap1GemProbability", "Boss: weight of this attack")]
    public int BossModeSwap1GemProbability { get; set; } = 0;

    [InspectorValue("BossModeSwap2GemsProbability", "Boss: weight of this attack")]
    public int BossModeSwap2GemsProbability { get; set; } = 0;

    [InspectorValue("BossModeSwap3GemsProbability", "Boss: weight of this attack")]
    public int BossModeSwap3GemsProbability { get; set; } = 0;

    [InspectorValue("BossModeTeleportGemsProbability", "Boss: weight of this attack")]
    public int BossModeTeleportGemsProbability { get; set; } = 0;

    [InspectorValue("IsGateLevel", "Played to open a gate on the map")]
    public bool IsGateLevel { get; set; } = false;

    [InspectorValue("UseLimiterSfx", "Play the running-out sounds of the limiter")]
    public bool UseLimiterSfx { get; set; } = true;

    [InspectorValue("MoshlingReward", "Moshling won by this level; empty when none")]
    public string MoshlingReward { get; set; } = "";

    [InspectorValue("BackgroundImage", "Background art of the level")]
    public string BackgroundImage { get; set; } = "";

    [InspectorValue("JellyBeanPrize", "Jelly beans awarded on winning")]
    public int JellyBeanPrize { get; set; } = 0;

    /// <summary>
    /// A plain board: every cell holds gems and starts with one, the top row spawns.
    /// </summary>
    public static int[] StandardTileData(int width, int height)
    {
        // The first width entries form row y = 0, the spawning row: on a 9 by 9 board entries 0 to
        // 8 get SPAWNER and entries 9 to 80 do not. A zero width or height gives an empty array.
        int[] tiles = new int[width * height];
        for (int i = 0; i < tiles.Length; i++)
        {
            TileType type = TileType.NORMAL | TileType.START_GAME_WITH_GEM;
            if (i < width)
            {
                type |= TileType.SPAWNER;
            }
            tiles[i] = (int)type;
        }
        return tiles;
    }
}
