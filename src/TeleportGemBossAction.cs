using System.Collections.Generic;
using Match3;

public class TeleportGemBossAction : BossAction {
    public TeleportGemBossAction(Board board, Random rand, LevelDescription levelDescription, EventHub eventHub, DefaultGemFactory gemFactory)
        : base(board, rand, levelDescription, eventHub, gemFactory) {}

    public override void Run()
    {
        List<Tile> tiles = GetRandomTilesToAffect(2);

        Tile tile1 = tiles[0], tile2 = tiles[1];
        // Both gems are read before either tile is reassigned; otherwise gem1 would be lost to the
        // overwrite.
        Gem gem1 = tile1.Gem, gem2 = tile2.Gem;

        // Emit move events
        _eventHub.EmitEvent(new GemMovedEvent(gem1, tile1, tile2));
        _eventHub.EmitEvent(new GemMovedEvent(gem2, tile2, tile1));

        // Set gems to new tiles
        tile1.Gem = gem2;
        tile2.Gem = gem1;

        // End the frame so the events can be handled and things can settle down
        _eventHub.EndFrame(null, 2);
    }
}
