namespace CommonTypes
{
    /// <summary>
    /// Exactly four values, numbered from 0: arrays are indexed by (int)direction and
    /// Enum.GetValues must give one entry per direction.
    /// </summary>
    public enum Direction
    {
        UP = 0,
        DOWN = 1,
        LEFT = 2,
        RIGHT = 3
    }
}
