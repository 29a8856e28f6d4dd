/*
 * Immutable game event carrying a source cell, a destination cell and a move count, all fixed at
 * construction; with no ToString override, the inherited one is used.
 */
using CommonTypes;
using Match3;

public class HomeGemShouldMoveEvent : GameChangedEvent
{
    public HomeGemShouldMoveEvent(Vector2Int sourcePosition, Vector2Int destinationPosition, int movesFromDestination)
    {
        SourcePosition = sourcePosition;
        DestinationPosition = destinationPosition;
        MovesFromDestination = movesFromDestination;
    }

    public Vector2Int SourcePosition { get; private set; }
    public Vector2Int DestinationPosition { get; private set; }
    public int MovesFromDestination { get; private set; }
}
