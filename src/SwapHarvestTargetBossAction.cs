/*
 * Recolors randomly chosen harvest-target tiles by putting in new normal gems with random colors,
 * excluding the color of the first chosen tile. It emits a replacement event per tile and ends one
 * frame for all of them.
 */
using System.Collections.Generic;

public class SwapHarvestTargetBossAction : BossAction
{
    public SwapHarvestTargetBossAction(int numberToSwap, Match3.Board board, Match3.Random rand, LevelDescription levelDescription, Match3.EventHub eventHub, Match3.DefaultGemFactory gemFactory) : base(board, rand, levelDescription, eventHub, gemFactory)
    {
        NumberToSwap = numberToSwap;
    }

    protected int NumberToSwap { get; private set; }

    public override void Run()
    {
        List<Match3.Tile> tilesToSwap = GetRandomHarvestTargetTilesToAffect(NumberToSwap);

        List<Match3.GemColor> allColors = new List<Match3.GemColor> {
            Match3.GemColor.COLOR_1, Match3.GemColor.COLOR_2, Match3.GemColor.COLOR_3,
            Match3.GemColor.COLOR_4, Match3.GemColor.COLOR_5, Match3.GemColor.COLOR_6
        };
        // Only the first tile's color is removed, and every tile draws from the same five
        // remaining colors, so new colors may repeat among tiles.
        allColors.Remove(tilesToSwap[0].Gem.Color);

        foreach (Match3.Tile tile in tilesToSwap)
        {
            Match3.Gem formerGem = tile.Gem;

            // Drawn separately for each tile from the remaining colors list.
            int randomColorInt = _rand.GetNextInt(0, allColors.Count);
            Match3.GemColor newColor = allColors[randomColorInt];
            // The new gem is always NORMAL, whatever type the old gem had.
            Match3.Gem newGem = _gemFactory.CreateGem(Match3.GemType.NORMAL, newColor);
            tile.Gem = newGem;
            _eventHub.EmitEvent(
                new Match3.GemReplacedEvent(
                    formerGem,
                    newGem,
                    Match3.GemReplacedEvent.CauseOfReplacement.BossAction,
                    tile.Position,
                    true));
        }
        // One frame end covers all recolored tiles.
        _eventHub.EndFrame(null, 2);
    }
}
