/// <summary>
/// State of a friend-list model's data load.
/// </summary>
public enum LoadingState
{
    LOADING,
    LOADING_COMPLETE,
    LOADING_ERROR
}
