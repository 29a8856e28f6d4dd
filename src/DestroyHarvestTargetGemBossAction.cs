/*
 * Boss action that removes gems from harvest-target tiles chosen at random through the base class,
 * reporting each removal before emptying its tile.
 */
using System.Collections.Generic;
using Match3;

public class DestroyHarvestTargetGemBossAction : BossAction {
    public DestroyHarvestTargetGemBossAction(Board board, Random rand, LevelDescription levelDescription, EventHub eventHub, DefaultGemFactory gemFactory)
        : base(board, rand, levelDescription, eventHub, gemFactory) { }

    public override void Run()
    {
        List<Tile> harvestTileChoices = GetRandomHarvestTargetTilesToAffect(1);
        foreach(Tile tile in harvestTileChoices)
        {
            // The event is built while the tile still holds its gem, so listeners receive the gem
            // being removed.
            _eventHub.EmitEventAndEndFrame(new GemRemovedEvent(tile.Gem, GemRemovedEvent.CauseOfRemoval.BossAction, null), 2);
            tile.Gem = null;
        }
    }
}
