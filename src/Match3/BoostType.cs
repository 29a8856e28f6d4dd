namespace Match3
{
    /// <summary>
    /// Exactly 11 values numbered 0..10 (tutorial data stores them as numbers).
    /// </summary>
    public enum BoostType
    {
        NONE,
        EXTRA_TURNS,
        EXTRA_TIME,
        TELEPORT,
        SHUFFLE,
        FREEZE_TIME,
        SUPER_BOOST,
        HAMMER,
        SHIELD,
        PERSISTENT_SHIELD,
        LOCK_TILE
    }

    public enum BoostUsageType
    {
        BOARD_INPUT,
        ONE_SHOT,
        PERSISTANT_OVER_TURNS
    }
}
