namespace Match3
{
    /// <summary>
    /// Stored in the low 4 bits of a gem mask, so every value is at most 15. COLOR_1..COLOR_6
    /// directly follow the single lowest value (Defines.GemColorValues[1..6] are the real
    /// colours). RANDOM_COLOR and NOT_APPLICABLE are the same value: the factory picks a random
    /// colour for it. In level data NONE means "colour chosen by the board fill".
    /// </summary>
    public enum GemColor
    {
        NONE = 0,
        COLOR_1 = 1,
        COLOR_2 = 2,
        COLOR_3 = 3,
        COLOR_4 = 4,
        COLOR_5 = 5,
        COLOR_6 = 6,
        COLOR_NONE = 13,
        RANDOM_COLOR = 15,
        NOT_APPLICABLE = RANDOM_COLOR
    }
}
