/// <summary>
/// A plain (non-Unity) singleton built on first access to Instance: constructor first, then
/// OnAwake. The object is stored before OnAwake runs, so OnAwake may read Instance; a constructor
/// that reads Instance would build a second object.
/// </summary>
public abstract class SelfInstantiatingSingleton<T> where T : class, ISelfInstantiatingSingleton, new()
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                T created = new T();
                if (_instance == null)
                {
                    _instance = created;
                    created.OnAwake();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Calls OnDestroy and forgets the instance; the next Instance access builds a new one.
    /// </summary>
    public static void DestroyInstance()
    {
        T instance = _instance;
        _instance = null;
        if (instance != null)
        {
            instance.OnDestroy();
        }
    }
}
