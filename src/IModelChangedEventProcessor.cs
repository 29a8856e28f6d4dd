using Match3;

/// <summary>
/// Receives every model event once the view has shown it.
/// </summary>
public interface IModelChangedEventProcessor
{
    void ProcessModelChangedEvent(ModelChangedEvent modelChangedEvent);
}
