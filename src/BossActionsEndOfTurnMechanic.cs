/*
 * Picks one weighted-random boss action at the end of each turn and runs it, unless the game has
 * ended. The constructor turns the level's per-action probabilities into a table that maps running
 * weight totals to actions. Run announces the boss phase and draws an action. If shield deflects
 * remain, it uses one up and reports a random matchable tile instead of running the action. Either
 * way it then announces the end of the phase and resolves the board. ShieldDeflects is set from
 * outside and counted down here.
 */
using System.Collections.Generic;
using System.Linq;

public class BossActionsEndOfTurnMechanic : EndOfTurnMechanic
{
    private Match3.Board _board;
    private Match3.Random _rand;
    private Match3.EventHub _eventHub;
    /// <summary>
    /// Running weight thresholds in ascending order, built once in SetupMechanics and scanned by
    /// GetRandomPossibleAction.
    /// </summary>
    private List<int> _sortedKeys;
    /// <summary>
    /// Sum of all nonzero weights, used as the roll's upper bound; if every weight is zero the key
    /// list is empty and the scan never picks an action.
    /// </summary>
    private int _totalWeights;
    /// <summary>
    /// Returned when no threshold is above the roll.
    /// </summary>
    private BossAction _defaultBossAction;

    public BossActionsEndOfTurnMechanic(Match3.Board board, Match3.Random rand, LevelDescription levelDescription, Match3.EventHub eventHub, Match3.DefaultGemFactory gemFactory)
    {
        _eventHub = eventHub;
        _rand = rand;
        _board = board;
        _defaultBossAction = new EmptyBossAction(board, rand, levelDescription, eventHub, gemFactory);
        SetupMechanics(board, rand, levelDescription, eventHub, gemFactory);
    }

    private Dictionary<int, BossAction> PossibleBossActions { get; set; }
    /// <summary>
    /// Deflections left; write-only from outside, decremented once per deflected action in Run.
    /// </summary>
    public int ShieldDeflects { private get; set; }

    private void SetupMechanics(Match3.Board board, Match3.Random rand, LevelDescription levelDescription, Match3.EventHub eventHub, Match3.DefaultGemFactory gemFactory)
    {
        PossibleBossActions = new Dictionary<int, BossAction>();
        // Paired with bossActions by index, so both arrays must keep the same length and order or
        // actions get the wrong probability.
        int[] weights = new int[]
        {
            levelDescription.BossModeDestroyRandomGemProbability,
            levelDescription.BossModeDestroyHarvestGemProbability,
            levelDescription.BossModeFreeze1HarvestGemProbability,
            levelDescription.BossModeFreeze2HarvestGemsProbability,
            levelDescription.BossModeFreeze3HarvestGemsProbability,
            levelDescription.BossModeStoneGem1LifeProbability,
            levelDescription.BossModeStoneGem3LivesProbability,
            levelDescription.BossModeStoneGem5LivesProbability,
            levelDescription.BossModeSwap1GemProbability,
            levelDescription.BossModeSwap2GemsProbability,
            levelDescription.BossModeSwap3GemsProbability,
            levelDescription.BossModeTeleportGemsProbability
        };

        BossAction[] bossActions = new BossAction[]
        {
            new DestroyRandomGemBossAction(board, rand, levelDescription, eventHub, gemFactory),
            new DestroyHarvestTargetGemBossAction(board, rand, levelDescription, eventHub, gemFactory),
            new FreezeHarvestTargetGemBossAction(1, board, rand, levelDescription, eventHub, gemFactory),
            new FreezeHarvestTargetGemBossAction(2, board, rand, levelDescription, eventHub, gemFactory),
            new FreezeHarvestTargetGemBossAction(3, board, rand, levelDescription, eventHub, gemFactory),
            new ReplaceGemBossAction(Match3.GemType.BLOCKER_1_LIFE, 1, board, rand, levelDescription, eventHub, gemFactory),
            new ReplaceGemBossAction(Match3.GemType.BLOCKER_3_LIVES, 1, board, rand, levelDescription, eventHub, gemFactory),
            new ReplaceGemBossAction(Match3.GemType.BLOCKER_5_LIVES, 1, board, rand, levelDescription, eventHub, gemFactory),
            new SwapHarvestTargetBossAction(1, board, rand, levelDescription, eventHub, gemFactory),
            new SwapHarvestTargetBossAction(2, board, rand, levelDescription, eventHub, gemFactory),
            new SwapHarvestTargetBossAction(3, board, rand, levelDescription, eventHub, gemFactory),
            new TeleportGemBossAction(board, rand, levelDescription, eventHub, gemFactory)
        };

        for (int i = 0; i < weights.Length; i++)
        {
            int weight = weights[i];
            BossAction bossAction = bossActions[i];

            // Zero weights are skipped because they would repeat the previous running total, and
            // Dictionary.Add throws on a duplicate key.
            if (weight != 0)
            {
                _totalWeights += weight;
                // The key is the running total after this weight, so with weights 10 then 5 the
                // first action owns rolls 0 to 9 and the second owns 10 to 14.
                PossibleBossActions.Add(_totalWeights, bossAction);
            }
        }

        // Sorting makes the ascending scan independent of the dictionary's enumeration order.
        _sortedKeys = GetSortedKeys();
    }

    private List<int> GetSortedKeys()
    {
        List<int> sortedKeys = PossibleBossActions.Keys.ToList();
        sortedKeys.Sort();
        return sortedKeys;
    }

    public void Run(bool gameHasEnded)
    {
        if (!gameHasEnded)
        {
            _eventHub.EmitEventAndEndFrame(new Match3.BossModeMachanicsBeginning(), 2);
            // The action is drawn even when a shield will deflect it, so each turn uses exactly
            // one roll either way.
            BossAction bossAction = GetRandomPossibleAction();
            if (ShieldDeflects <= 0)
            {
                bossAction.Run();
            }
            else
            {
                // Decremented before the event is emitted, so the event carries the count that
                // remains.
                ShieldDeflects--;
                // Deflect this boss action and select a gem to "thank" player
                List<Match3.Tile> tilesWithGems = _board.TilesWithMatchableGems.ToList();
                tilesWithGems.Shuffle();
                // After the shuffle, the first tile is a random matchable tile.
                List<Match3.Tile> tileToThankSelected = tilesWithGems.Take(1).ToList();
                Match3.Tile tileToThank = tileToThankSelected[0];
                _eventHub.EmitEvent(new Match3.ShieldDeflectEvent(tileToThank, ShieldDeflects));
                _eventHub.EmitEvent(new Match3.ShieldBoostUsedEvent(true));
            }
            // The ending event and board resolution run whether the action ran or was deflected.
            _eventHub.EmitEventAndEndFrame(new BossModeMechanicEnding(), 2);

            _board.ResolveBoardWithoutEndingTurn();
        }
    }

    private BossAction GetRandomPossibleAction()
    {
        // A roll equal to a key selects the next key's action, so each action wins in proportion
        // to its weight, since GetNextInt excludes its upper bound.
        int weight = _rand.GetNextInt(0, _totalWeights);
        // Stays the empty action if the scan finds no threshold above the roll.
        BossAction bossAction = _defaultBossAction;
        // Keys must be scanned in ascending order so the first threshold above the roll
        // wins.
        foreach (int possibleAction in _sortedKeys)
        {
            if (weight < possibleAction)
            {
                bossAction = PossibleBossActions[possibleAction];
                break;
            }
        }

        return bossAction;
    }
}
