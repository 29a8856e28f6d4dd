/*
 * Boss action that picks a random tile holding a matchable gem, reports the gem's removal through
 * the event hub, then empties that tile.
 */
using System.Collections.Generic;
using Match3;
using System.Linq;

public class DestroyRandomGemBossAction : BossAction {
    public DestroyRandomGemBossAction(Board board, Random rand, LevelDescription levelDescription, EventHub eventHub, DefaultGemFactory gemFactory)
        : base(board, rand, levelDescription, eventHub, gemFactory) {}

    public override void Run()
    {
        List<Tile> tiles = _board.TilesWithMatchableGems.ToList();
        // The index is drawn from the shared random source across the snapshot list.
        int randIndex = _rand.GetNextInt(0, tiles.Count);
        Tile targetTile = tiles[randIndex];

        _eventHub.EmitEventAndEndFrame(new GemRemovedEvent(targetTile.Gem, GemRemovedEvent.CauseOfRemoval.BossAction, null), 2);
        targetTile.Gem = null;
    }
}
