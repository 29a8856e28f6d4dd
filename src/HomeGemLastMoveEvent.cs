/*
 * Immutable game event carrying one move count, set once in the constructor; ToString prints it,
 * so 3 gives 'MovesFromDestination: 3'.
 */
using CommonTypes;
using Match3;

public class HomeGemLastMoveEvent : GameChangedEvent
{
    public HomeGemLastMoveEvent(int movesFromDestination)
    {
        MovesFromDestination = movesFromDestination;
    }

    public int MovesFromDestination { get; private set; }

    public override string ToString()
    {
        return string.Format("MovesFromDestination: {0}", MovesFromDestination);
    }
}
