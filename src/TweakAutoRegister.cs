/*
 * Wraps a target object with a type and unique ID, registers the wrapper with TweakSystem when
 * constructed, and unregisters it on Dispose or finalization. A null target skips registration
 * entirely, so the ID and type stay at the "Invalid" marker.
 */
using System;
using UnityEngine;

public class TweakAutoRegister : IDisposable 
{
    const string INVALID_ID = "Invalid";

    object _target = null;
    string _uID = INVALID_ID;
    string _type = INVALID_ID;

    public TweakAutoRegister(object objectTarget, string objectType, string objectUID)
    {
        // If the object is null, nothing to do.
        if (objectTarget == null)
        {
            return;
        }

        _uID = objectUID;
        _type = objectType;
        _target = objectTarget;

        // Automatically register with the tweak system
        TweakSystem.Instance.RegisterObject(this);

        // By this point the object is already registered, so this check only logs an error when
        // the ID or type equals the marker.
        if ( _uID == INVALID_ID || _type == INVALID_ID  || _target == null)
        {
            Debug.LogError("Trying to register an invalid object with the Tweak System");
        }
    }

    /// <summary>
    /// If Dispose was never called, the finalizer still unregisters the wrapper.
    /// </summary>
    ~TweakAutoRegister ()
    {
        Dispose();
    }

    #region IDisposable implementation

    public string UID
    {
        get
        {
            return _uID;
        }
    }

    public string Type
    {
        get
        {
            return _type;
        }
    }

    public object Target
    {
        get
        {
            return _target;
        }
    }

    public void Dispose ()
    {
        // Remove this object from the refresh list to stop refreshing.
        TweakSystem.Instance.UnRegisterObject( this );
    }

    #endregion
}
