/*
 * Boss action whose turn does nothing, leaving the board, random source and event hub untouched.
 */
using Match3;

public class EmptyBossAction : BossAction {
    public EmptyBossAction(Board board, Random rand, LevelDescription levelDescription, EventHub eventHub, DefaultGemFactory gemFactory)
        : base(board, rand, levelDescription, eventHub, gemFactory) {}

    public override void Run() {}
}
