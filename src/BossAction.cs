/*
 * Abstract base for boss actions: each subclass implements Run and works on the board, random
 * source, level description, event hub and gem factory handed to the constructor. Two helpers pick
 * random tiles that hold matchable gems. One picks from the whole board; the other prefers tiles
 * matching one randomly chosen harvest target of the level and tops up from the whole board. Both
 * shuffle with BoardReshuffler and the shared random source, so each pick also advances that
 * source.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;

public abstract class BossAction
{
	protected Match3.Board _board;
	protected Match3.Random _rand;
	protected EventHub _eventHub;
	protected LevelDescription _leveDescription;
	protected DefaultGemFactory _gemFactory;

	public BossAction (Board board, Random rand, LevelDescription levelDescription, EventHub eventHub, DefaultGemFactory gemFactory)
	{
		_board = board;
		_rand = rand;
		_eventHub = eventHub;
		_leveDescription = levelDescription;
		_gemFactory = gemFactory;
	}

	public abstract void Run();

    /// <summary>
    /// Copies the matchable-gem tiles to a list, shuffles the copy and takes the first
    /// numberOfTilesToAffect entries. If the board has fewer tiles than asked for, all of them come
    /// back in shuffled order; zero gives an empty list.
    /// </summary>
    protected List<Match3.Tile> GetRandomTilesToAffect(int numberOfTilesToAffect )
    {
        var listOfTilesToSwapWithNewJelly = _board.TilesWithMatchableGems.ToList();
        BoardReshuffler.Shuffle(listOfTilesToSwapWithNewJelly, _rand);
        return listOfTilesToSwapWithNewJelly.Take(numberOfTilesToAffect).ToList();
    }

    /// <summary>
    /// First, try to get random tiles from the existing harvest targets
    /// Second, make up the remainder of the board from regular tiles
    /// </summary>
    protected List<Match3.Tile> GetRandomHarvestTargetTilesToAffect(int numberOfTilesToAffect )
    {
        // The mask keys come back in a deterministic order, so the random index drawn below picks
        // the same target for the same random state.
        var harvestTargetMasks = _leveDescription.HarvestTargetsKeyedByMask.GetDeterministicallyOrderedKeys();
        var tilesWithGems = _board.TilesWithMatchableGems;

        var tilesMatchingRandomHarvestTarget = new List<Match3.Tile>();
        // With no harvest targets, or when the chosen target matches no tile, the list stays empty
        // and every tile comes from the shuffled whole-board list.
        if(harvestTargetMasks.Any()) {
            var matchingTiles = GetTilesMatchingRandomHarvestTarget(harvestTargetMasks, tilesWithGems);
            if (matchingTiles.Any ()) {
                tilesMatchingRandomHarvestTarget = matchingTiles;
            }
        }

        var randomTargetTilesToAffect = new List<Match3.Tile>(numberOfTilesToAffect);

        BoardReshuffler.Shuffle(tilesMatchingRandomHarvestTarget, _rand);
        // Example: asking for 5 tiles when 3 tiles match the target takes all 3 matching tiles,
        // then the first 2 of a freshly shuffled copy of every matchable-gem tile.
        if (numberOfTilesToAffect <= tilesMatchingRandomHarvestTarget.Count) {
            randomTargetTilesToAffect.AddRange (tilesMatchingRandomHarvestTarget.Take(numberOfTilesToAffect));
        } else {
            var restOfBoardTiles = tilesWithGems.ToList();
            BoardReshuffler.Shuffle(restOfBoardTiles, _rand);

            randomTargetTilesToAffect.AddRange(tilesMatchingRandomHarvestTarget);
            var numberOfTilesNeededFromRestOfBoard = numberOfTilesToAffect - randomTargetTilesToAffect.Count;
            randomTargetTilesToAffect.AddRange (restOfBoardTiles.Take (numberOfTilesNeededFromRestOfBoard));
        }

        return randomTargetTilesToAffect;
    }


    private List<Match3.Tile> GetTilesMatchingRandomHarvestTarget(List<int> harvestTargets, IEnumerable<Match3.Tile> tilesWithGems)
    {
        // A single harvest target is drawn at random for each call, and only tiles matching that
        // one target are gathered.
        var randomHarvestTargetIndex = _rand.GetNextInt(0, harvestTargets.Count);
        var randomHarvestTargetBitmask = harvestTargets[randomHarvestTargetIndex];

        var harvestType = GemType.NORMAL;
        var harvestColor = GemColor.NOT_APPLICABLE;

        GemUtils.GetGemTypeColorFromBitmask(randomHarvestTargetBitmask, out harvestType, out harvestColor);

        IEnumerable<Match3.Tile> matchingTiles;
        // A NORMAL target is matched on colour alone; any other gem type must match both colour
        // and type.
        if (harvestType == GemType.NORMAL)
        {
            matchingTiles = tilesWithGems
                .Where(tile => tile.Gem.Color == harvestColor)
                .ToList();
        }
        else
        {
            matchingTiles = tilesWithGems
                .Where(tile => tile.Gem.Color == harvestColor && tile.Gem.Type == harvestType);
        }
        return matchingTiles.ToList ();
    }
}
