/// <summary>
/// What SelfInstantiatingSingleton calls on its instance: OnAwake right after it is built, OnDestroy
/// when it is dropped.
/// </summary>
public interface ISelfInstantiatingSingleton
{
    void OnAwake();
    void OnDestroy();
}
