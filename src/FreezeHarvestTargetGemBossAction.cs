/*
 * Freezes up to NumberToFreeze randomly chosen harvest-target tiles and emits a type-change event
 * for each one.
 */
using System.Collections.Generic;

public class FreezeHarvestTargetGemBossAction : BossAction
{
    public FreezeHarvestTargetGemBossAction(int numberToFreeze, Match3.Board board, Match3.Random rand, LevelDescription levelDescription, Match3.EventHub eventHub, Match3.DefaultGemFactory gemFactory) : base(board, rand, levelDescription, eventHub, gemFactory)
    {
        NumberToFreeze = numberToFreeze;
    }

    public int NumberToFreeze { get; private set; }

    public override void Run()
    {
        List<Match3.Tile> tilesToFreeze = GetRandomHarvestTargetTilesToAffect(NumberToFreeze);

        foreach (Match3.Tile tile in tilesToFreeze)
        {
            // Captured before Freeze so the event carries both the old and new tile type.
            Match3.TileType previousTileType = tile.Type;
            tile.Freeze();
            _eventHub.EmitEvent(new Match3.TileTypeChangedEvent(tile, previousTileType, tile.Type, Match3.GemRemovedEvent.CauseOfRemoval.BossAction));
        }
        // A single frame end covers every frozen tile, unlike ReplaceGemBossAction, which ends a
        // frame per gem.
        _eventHub.EndFrame(null, 2);
    }
}
