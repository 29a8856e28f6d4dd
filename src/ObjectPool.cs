/*
 * Keeps a reusable stock of inactive copies of one template object so callers can take and give
 * back instances instead of creating and destroying them each time. Instances start out as
 * inactive children of the pool's transform in `_pool`. Get calls take the last entry, activate it
 * and move it to `_notReturnedToPool`. `ReturnToPool` deactivates an instance and moves it back.
 * Both get paths share `cachedTransform`, the parent recorded by the latest get, and
 * `ReturnToPool` reparents under it. `EmptyPool`, which also runs on destroy, destroys everything
 * in both lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Pooled entries may be GameObjects or Components; for a Component, activation, parenting and
/// destruction act on its GameObject.
/// </summary>
[Serializable]public class ObjectPool : MonoBehaviour
{
    [SerializeField]private Object _objectToInstantiate;
    /// <summary>
    /// Instances handed out and not yet returned, tracked so `EmptyPool` can destroy them too.
    /// </summary>
    private List<Object> _notReturnedToPool = new List<Object>();
    [SerializeField]private List<Object> _pool;
    /// <summary>
    /// Batch size used when a get finds the pool empty, so one empty get creates four instances,
    /// hands out one and leaves three.
    /// </summary>
    private const int NUM_TO_INCREMENT_BY = 4;
    public Object ObjectToInstantiate
    {
        get
        {
            return this._objectToInstantiate;
        }

    }
    /// <summary>
    /// Holds the parent of the most recently taken instance; `ReturnToPool` reparents every
    /// returned object here, and it is null until the first get.
    /// </summary>
    private Transform cachedTransform;

    /// <summary>
    /// Replaces `_pool` with a new list, so entries from an earlier call are no longer tracked.
    /// </summary>
    public void CreatePool(Object objectToInstantiate, int initialCount, GameObject parentObject = null)
    {
        _objectToInstantiate = objectToInstantiate;
        _pool = new List<Object>();
        InstantateSomePooledObjects(initialCount);
    }
    
    public void Awake()
    {
        // Unity's overloaded equality makes this also true for a destroyed template.
        if (_objectToInstantiate == null)
        {
            Debug.LogError(string.Format("Object pool {0} awoke with no template object", this.transform.name));
        }
    }

    public void OnDestroy()
    {
        EmptyPool();
        _objectToInstantiate = null;
    }

    private void InstantateSomePooledObjects(int count)
    {
        // Without a template nothing is added, so callers that expected new entries still see an
        // empty pool.
        if (_objectToInstantiate == null)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            Object newObject = (Object)Instantiate(_objectToInstantiate);
            if (newObject is GameObject)
            {
                GameObject newGameObject = newObject as GameObject;
                // New copies become inactive children of the pool so they sit hidden until taken.
                newGameObject.transform.SetParentMaintainingTransform(this.transform);
                newGameObject.SetActive(false);   
            }
            else if(newObject is Component)
            {
                Component newComponent = newObject as Component;
                newComponent.transform.SetParentMaintainingTransform(this.transform);
                newComponent.gameObject.SetActive(false);   
            }
    
            _pool.Add(newObject);
        }

    }
    
    /// <summary>
    /// Returns an object that had been pulled from the pool
    /// </summary>
    /// <param name="objectToReturn"></param>
    public void ReturnToPool(Object objectToReturn)
    {
        // Unity equality means a destroyed object also counts as null here and throws.
        if (objectToReturn == null)
        {
            throw new Exception("Returning null to the pool");
        }
        // Adding before deactivating is fine because nothing reads the pool in between; the object
        // becomes the next one handed out, since gets take from the end.
        _pool.Add(objectToReturn);
        _notReturnedToPool.Remove(objectToReturn);

        // Not an else-if, but an object can't be both, so at most one branch runs; other Object
        // types are stored without any change.
        if (objectToReturn is GameObject)
        {
            (objectToReturn as GameObject).SetActive(false);
            (objectToReturn as GameObject).transform.SetParentMaintainingTransform(cachedTransform);
        }
        if (objectToReturn is Component)
        {
            (objectToReturn as Component).gameObject.SetActive(false);
            (objectToReturn as Component).transform.SetParentMaintainingTransform(cachedTransform);
        }
    }

    public void EmptyPool()
    {
        // Unity's null comparison skips entries already destroyed elsewhere, so `Destroy` is not
        // called on them again.
        foreach (var pooledObject in _pool)
        {
            //if its already been disposed of then there's nothing doing
            if (pooledObject == null)
            {
                continue;
            }
            if (pooledObject is GameObject)
            {
                // Destroy is deferred by Unity to the end of the frame, so the objects still exist
                // when the lists are cleared below.
                Destroy(pooledObject);   
            }
            else if(pooledObject is Component)
            {
                Component pooledComponent = pooledObject as Component;
                //if this isn't set then its prbably a sub component of an object that has only just started, avoid
                if (pooledComponent.gameObject == null)
                {
                    continue;
                }
                Destroy(pooledComponent.gameObject);
            }
        }
        
        //destroy objects that were taking objects from the pool but then didn't return them to it
        foreach (var pooledObject in _notReturnedToPool)
        {
            //if its already been disposed of then there's nothing doing
            if (pooledObject == null)
            {
                continue;
            }
            if (pooledObject is GameObject)
            {
                Destroy(pooledObject);   
            }
            else if(pooledObject is Component)
            {
                Component pooledComponent = pooledObject as Component;
                //if this isn't set then its prbably a sub component of an object that has only just started, avoid
                if (pooledComponent.gameObject == null)
                {
                    continue;
                }
                Destroy(pooledComponent.gameObject);
            }
        }
        
        // Clearing after both loops means the pool is empty afterwards even for skipped null
        // entries.
        _pool.Clear();
        _notReturnedToPool.Clear();
    }
    
    /// <summary>
    /// `as T` yields null rather than throwing when the pooled object isn't a `T`.
    /// </summary>
    public T GetPooledObject<T>() where T:Object
    {
        return GetPooledObject() as T;
    }

    public Object GetPooledObject()
    {
        if (_pool.Count == 0)
        {
            InstantateSomePooledObjects(NUM_TO_INCREMENT_BY);
            // This reads the template's name, so an empty pool with no template fails here instead
            // of reaching the final throw.
            Debug.LogWarning("Pool : " + _objectToInstantiate.name + " empty, allocating an extra object.");
        }
        
        if (_pool.Count > 0)
        {
            // Taking from the end is last-in first-out, so the most recently returned instance is
            // reused first.
            Object returnObject = _pool[(_pool.Count - 1)];
            if (returnObject == null)
            {
                throw new InvalidOperationException(string.Format("Found object in pool {0} which is null, something has disposed of it",transform.name));
            }
            _pool.Remove(returnObject);
            _notReturnedToPool.Add(returnObject);          
            
            if (returnObject is GameObject)
            {
                GameObject returnGameObject = returnObject as GameObject;
                returnGameObject.SetActive(true);
                // Adds a `DoNotDestroy` component only once per instance, since it stays on the
                // object across later reuse.
                if (returnGameObject.GetComponent<DoNotDestroy>() == null)
                {
                    returnGameObject.AddComponent<DoNotDestroy>();
                }
                // The instance is still under its pool parent here, so this records the pool's
                // transform for later returns.
                cachedTransform = (returnObject as GameObject).transform.parent;
            }
            else if(returnObject is Component)
            {
                Component returnComponent = returnObject as Component;
                returnComponent.gameObject.SetActive(true);
                if (returnComponent.gameObject.GetComponent<DoNotDestroy>() == null)
                {
                    returnComponent.gameObject.AddComponent<DoNotDestroy>();
                }
                cachedTransform = (returnObject as Component).transform.parent;
            }
            else
            {
                // The object is already moved to `_notReturnedToPool` when this throws, so
                // `EmptyPool` still destroys it.
                throw new Exception("Don't know what to do with this.");
            }

            return returnObject;
        }
        
        throw new Exception("Couldn't get an object from the pool");
    }
    
    public T GetPooledObjectAndReParent<T>(Transform newParent) where T:Object
    {
        return GetPooledObjectAndReParent(newParent) as T;
    }

    /// <summary>
    /// Same path as `GetPooledObject` except it adds no `DoNotDestroy` component and moves the
    /// instance under `newParent`.
    /// </summary>
    public Object GetPooledObjectAndReParent(Transform newParent)
    {
        if (_pool.Count == 0)
        {
            InstantateSomePooledObjects(NUM_TO_INCREMENT_BY);
            Debug.LogWarning("Pool : " + _objectToInstantiate.name + " empty, allocating an extra object.");
        }
        
        if (_pool.Count > 0)
        {
            Object returnObject = _pool[(_pool.Count - 1)];
            if (returnObject == null)
            {
                throw new InvalidOperationException(string.Format("Found object in pool {0} which is null, something has disposed of it",transform.name));
            }
            _pool.Remove(returnObject);
            _notReturnedToPool.Add(returnObject);          
            
            if (returnObject is GameObject)
            {
                (returnObject as GameObject).SetActive(true);
                // The parent is read before reparenting, so `ReturnToPool` later sends the object
                // back under its pool parent rather than `newParent`.
                cachedTransform = (returnObject as GameObject).transform.parent;
                (returnObject as GameObject).transform.SetParentMaintainingTransform(newParent);
            }
            
            // Objects that are neither type are returned unchanged instead of throwing.
            if(returnObject is Component)
            {
                (returnObject as Component).gameObject.SetActive(true);
                cachedTransform = (returnObject as Component).transform.parent;
                (returnObject as Component).transform.SetParentMaintainingTransform(newParent);
            }

            return returnObject;
        }
        
        throw new Exception("Couldn't get an object from the pool");
    }
}
