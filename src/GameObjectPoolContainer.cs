/*
 * Keeps one ObjectPool per pooled object name, survives scene loads, and lets callers create a
 * pool at runtime or look one up by the object's name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameObjectPoolContainer : SingletonBehaviour<GameObjectPoolContainer> {

    /// <summary>
    /// Any is all bits set in the enum. If you add a new Active Scene option, you need to update
    /// everything where this enum is used.
    /// </summary>
    [FlagsAttribute] /* Allows for ActiveScene.InGame | ActiveScene.InMap */
    public enum ActiveScene
    {
        InGame = 1 << 0,
        InMap = 1 << 1,
        Any = 3,
    };

    Dictionary<string, ObjectPool> _objectNameToPools = new Dictionary<string,ObjectPool>();
 
    [SerializeField]
    List <ObjectPool> _inGameObjectPools = new List<ObjectPool>();
    
    protected override void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        // Rebuilds the lookup from the serialized pools; two pools whose objects share a name make
        // Dictionary.Add throw.
        _objectNameToPools = new Dictionary<string, ObjectPool>();

        foreach (var inGamePool in _inGameObjectPools) {
            _objectNameToPools.Add(inGamePool.ObjectToInstantiate.name, inGamePool);
        }

        base.Awake();
    }

    public void CreatePoolForObject(UnityEngine.Object pooledObject, int count, ActiveScene scene) {
            
        GameObject pool = new GameObject(string.Format("ObjectPool_{0}", pooledObject));
        pool.transform.parent = this.transform;

        ObjectPool objectPool = pool.AddComponent<ObjectPool>();
        objectPool.CreatePool(pooledObject, count, pool);

        // Keys are object names, so a different object whose name is already registered is
        // rejected here as well.
        if (_objectNameToPools.ContainsKey(pooledObject.name)) {
            throw new Exception(string.Format("ObjectsPools already contains pooledObject : {0}", pooledObject));
        }

        _inGameObjectPools.Add(objectPool);
        _objectNameToPools.Add(pooledObject.name, objectPool);
    }

    public ObjectPool GetPoolForObject(UnityEngine.Object pooledObject) {
        // An unknown name is logged with the object as context and yields null, so callers must
        // check the result.
        if (!_objectNameToPools.ContainsKey(pooledObject.name)) {
            Debug.LogError(string.Format("Cannot Find Object Pool for Pooled Object : {0}", pooledObject), pooledObject);
            return null;
        }

        ObjectPool objectPool = _objectNameToPools[pooledObject.name];
        return objectPool;
    }

}
