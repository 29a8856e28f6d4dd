namespace Match3
{
    public interface IGemFactory
    {
        /// <summary>
        /// NOT_APPLICABLE (also RANDOM_COLOR) asks for a random colour where the type has one.
        /// </summary>
        Gem CreateGem(GemType gemType, GemColor gemColor = GemColor.NOT_APPLICABLE);
    }
}
