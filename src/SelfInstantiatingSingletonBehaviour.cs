using UnityEngine;

/// <summary>
/// A MonoBehaviour singleton that makes itself on first access to Instance: an object already in
/// the scene, else the Resources prefab named after the class, else a new GameObject carrying the
/// component. Subclasses call DontDestroyOnLoad themselves. Instance is null while the application
/// quits.
/// </summary>
public abstract class SelfInstantiatingSingletonBehaviour<T> : MonoBehaviour where T : Component
{
    private static T _instance;
    private static bool _quitting;

    public static T Instance
    {
        get
        {
            if ((UnityEngine.Object)_instance != null)
            {
                return _instance;
            }
            _instance = null;
            if (_quitting)
            {
                return null;
            }

            T found = (T)FindObjectOfType(typeof(T));
            if (found != null)
            {
                _instance = found;
                return _instance;
            }

            string name = typeof(T).Name;
            GameObject prefab = Resources.Load(name, typeof(GameObject)) as GameObject;
            GameObject go;
            if (prefab != null && prefab.GetComponent<T>() != null)
            {
                go = (GameObject)Instantiate(prefab);
                go.name = name;
            }
            else
            {
                go = new GameObject(name);
                go.AddComponent<T>();
            }
            if ((UnityEngine.Object)_instance == null)
            {
                _instance = go.GetComponent<T>();
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if ((UnityEngine.Object)_instance == null)
        {
            _instance = this as T;
        }
    }

    private void OnApplicationQuit()
    {
        _quitting = true;
    }

    protected virtual void OnDestroy()
    {
        if ((object)_instance == this)
        {
            _instance = null;
        }
    }
}
