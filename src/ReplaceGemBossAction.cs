/*
 * Replaces the gems on randomly chosen tiles with new gems of the configured type, keeping each
 * old gem's color, and reports each replacement as a boss action.
 */
using System.Collections.Generic;

public class ReplaceGemBossAction : BossAction
{
    public ReplaceGemBossAction(Match3.GemType replacement, int numberToReplace, Match3.Board board, Match3.Random rand, LevelDescription levelDescription, Match3.EventHub eventHub, Match3.DefaultGemFactory gemFactory) : base(board, rand, levelDescription, eventHub, gemFactory)
    {
        Replacement = replacement;
        NumberToReplace = numberToReplace;
    }

    protected Match3.GemType Replacement { get; private set; }
    protected int NumberToReplace { get; private set; }

    public override void Run()
    {
        List<Match3.Tile> tiles = GetRandomTilesToAffect(NumberToReplace);

        foreach (Match3.Tile tile in tiles)
        {
            // The old gem is kept so the event can report what was replaced.
            Match3.Gem formerGem = tile.Gem;
            // Only the type changes; passing the old color keeps the tile's color the same.
            Match3.Gem newGem = _gemFactory.CreateGem(Replacement, formerGem.Color);
            tile.Gem = newGem;
            // Each replacement emits its event and ends its own frame, so replacements are shown
            // one after another when NumberToReplace is above 1.
            _eventHub.EmitEventAndEndFrame(
                new Match3.GemReplacedEvent(
                    formerGem,
                    newGem,
                    Match3.GemReplacedEvent.CauseOfReplacement.BossAction,
                    tile.Position,
                    true),
                2);
        }
    }
}
