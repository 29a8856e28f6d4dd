/*
 * Shared base type for game-level events; it adds nothing to ModelChangedEvent.
 */
namespace Match3
{
    public class GameChangedEvent : ModelChangedEvent
    {
    }
}
