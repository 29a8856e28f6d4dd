/*
 * Keeps one shared store of tweak values, nested as type string → UID → class name → member name →
 * value, and writes them by reflection into members marked with InspectorValueAttribute on
 * registered objects. RefreshFromLoader replaces the maps with a loader's data and reapplies them
 * to every registered object. RegisterObject lazy-loads a missing entry, then applies. When an
 * object has no entry, its current member values are recorded as its defaults instead. After the
 * base values, any A/B entry for the same type and UID is applied on top, and the serialization
 * helpers and GetDelta work on the same nested shape.
 */
using UnityEngine;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using MiniJSON;
using Fabric;

public class TweakSystem
{
    /// <summary>
    /// Every reflection lookup uses these flags, so instance members are found whether public or
    /// not, and static members are never considered.
    /// </summary>
    public static BindingFlags UsageFlags
    {
        get { return BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic; }
    }

    public string StateKey { get; set; }

    /// <summary>
    /// For example, version "1.2" gives persistentDataPath + "/Config/AB/1.2/ABData".
    /// </summary>
    public string ABDataFile(string versionNumber)
    {
        return String.Format(Application.persistentDataPath + "/Config/AB/{0}/ABData", versionNumber);
    }

    // This is the core object map loaded from binded.
    Dictionary<string, object> _tweakObjectMap = new Dictionary<string, object>();
    
    /// <summary>
    /// Returns the live dictionary rather than a copy, so a caller's edits change what later
    /// applies read.
    /// </summary>
    public Dictionary<string, object> Data { get { return _tweakObjectMap; } }

    // The AB enabled/disabled status of containers
    Dictionary<string, object> _abData = new Dictionary<string, object>();

    /// <summary>
    /// Has the same nesting as the main map, type → UID → class name → member → value, which is how
    /// ApplyTweaksToObject reads it.
    /// </summary>
    public Dictionary<string, object> ABData { get { return _abData; } }

    // Type resolution for bind.
    Dictionary<string, List<string>> _tweakTypeMap = new Dictionary<string, List<string>>();
    
    /// <summary>
    /// Replaced wholesale by RefreshFromLoader along with the other two maps.
    /// </summary>
    public Dictionary<string, List<string>> TweakTypeMap { get { return _tweakTypeMap; } }

    // List of registered objects.
    List<TweakAutoRegister> _tweakRegisteredObjects = new List<TweakAutoRegister>();
    
    /// <summary>
    /// Created on first access to Instance. Clear and Destroy null it, so the next access builds a
    /// fresh, empty system.
    /// </summary>
    private static TweakSystem _instance = null;

    /// <summary>
    /// Per-type cache filled by GetReflectedDataForType, so each type is reflected once and kept
    /// for the instance's lifetime.
    /// </summary>
    private Dictionary<System.Type, ReflectedData> _allReflectedData = new Dictionary<System.Type, ReflectedData>();


    /// <summary>
    /// Holds the marked properties and fields of one type. The lookup includes inherited public and
    /// protected members but not private members of base classes, which is one reason base types
    /// are reflected separately during the base-class walk.
    /// </summary>
    private class ReflectedData
    {
        public PropertyInfo[] Properties { get; private set; }
        public FieldInfo[] Fields { get; private set; }

        public ReflectedData(System.Type type)
        {
            // With inherit set to false, only an attribute placed on the member itself counts, not
            // one on an overridden base declaration.
            Properties = type.GetProperties(TweakSystem.UsageFlags)
                             .Where(property => Attribute.IsDefined(property, typeof(InspectorValueAttribute), false))
                             .ToArray();

            Fields = type.GetFields(TweakSystem.UsageFlags)
                         .Where(field => Attribute.IsDefined(field, typeof(InspectorValueAttribute), false))
                         .ToArray();
        }
    }

    public static TweakSystem Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TweakSystem();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Drops the reference without emptying the maps, so any code still holding the old instance
    /// keeps its data and registrations.
    /// </summary>
    public static void Clear()
    {
        if (_instance != null)
        {
            _instance = null;
        }
    }

    public TweakSystem()
    {
    }

    /// <summary>
    /// Is there any tweak data to rely on?  If no, you should not auto-register tweakables.
    /// </summary>
    public bool HasData()
    {
        // Counts type keys, so a type present with no UID entries still counts as data.
        return _tweakObjectMap.Count > 0;
    }

    /// <summary>
    /// If no objects are registered yet, then read tweak data from the provided loader, and return
    /// whether or not it was loaded.
    /// </summary>
    public bool RefreshFromLoaderIfNeeded(TweakDataLoader loader)
    {
        // Once anything is registered this returns false and leaves the data untouched, so newer
        // data must then go through RefreshFromLoader directly.
        if (_tweakRegisteredObjects.Count > 0) return false;
        RefreshFromLoader(loader);
        return true;
    }

    /// <summary>
    /// Reads tweak data and calls refresh to apply to any registered objects.
    /// </summary>
    public void RefreshFromLoader(TweakDataLoader loader)
    {
        // The loader's dictionaries are taken by reference, not merged, so entries held before,
        // including recorded defaults, are kept only if the loader carries them.
        _tweakObjectMap = loader.TweakData;
        _tweakTypeMap = loader.TweakMapData;
        _abData = loader.ABData;
        
        Refresh();
    }

    /// <summary>
    /// Clears internals.
    /// </summary>
    public void Destroy()
    {
        // The reflection cache and A/B map are left as they are. Because _instance is nulled, the
        // next Instance access creates a new system.
        _tweakObjectMap.Clear();
        _tweakRegisteredObjects.Clear();
        _instance = null;
    }

    private ReflectedData GetReflectedDataForType(System.Type type)
    {
        ReflectedData r;
        if(!_allReflectedData.TryGetValue(type, out r))
        {
            r = new ReflectedData(type);
            _allReflectedData.Add(type, r);
        }
        return r;
    }


    /// <summary>
    /// Registers a specific object for tweaking if relevant.
    /// </summary>
    public void RegisterObject(TweakAutoRegister tweakObject)
    {
        // If we're going to need to lazy-load data for this object, do so now.
        if (!HasLoadedTweakableTypeData(tweakObject.UID, tweakObject.Type))
        {
            // On web player platforms this throws, and the object is then never added to the
            // registered list.
            LoadTweakableDataForObject(tweakObject.UID, tweakObject.Type);
        }
        // Duplicates are not checked, so registering the same object twice lists it twice and
        // Refresh applies to it twice.
        _tweakRegisteredObjects.Add(tweakObject);

        // If there is still no entry after loading, this records the object's current values as
        // its defaults instead of changing them.
        ApplyTweaksToObject(tweakObject.UID, tweakObject.Type, tweakObject.Target);
    }

    public void UnRegisterObject(TweakAutoRegister tweakObject)
    {
        // Removes one matching registration. The object's UID entry in the data map stays.
        _tweakRegisteredObjects.Remove(tweakObject);
    }

    /// <summary>
    /// Applies the currently existing tweaking data to all registered TweakAutoRegister objects.
    /// </summary>
    public void Refresh()
    {
        foreach (TweakAutoRegister currentTweakObject in _tweakRegisteredObjects)
        {
            // Applies in registration order, so a later object sharing a UID with an earlier one
            // reads the same map.
            ApplyTweaksToObject(currentTweakObject.UID, currentTweakObject.Type, currentTweakObject.Target);
        }
    }

    /// <summary>
    /// Applies the tweak values to the given object.
    /// </summary>
    public void ApplyTweaksToObject(string uID, string objectType, object tweakableObject)
    {
        // With no type key nothing happens beyond the log, and no defaults are recorded, since
        // defaults can only be added under an existing type dictionary.
        if (!_tweakObjectMap.ContainsKey(objectType))
        {
            Debug.LogError(string.Format("Tring to apply tweaks to object {0}, but the tweak object map doesn't contain it", objectType));
            return;
        }

        // Each type entry must be a Dictionary<string, object>; anything else throws
        // InvalidCastException here.
        Dictionary<string, object> uIDObjectsMap = (Dictionary<string, object>)_tweakObjectMap[objectType];
        object newObjectMap = null;

        uIDObjectsMap.TryGetValue(uID, out newObjectMap);

        // If we can't find the instance it means we haven't registered this tweakable before so add it
        if (newObjectMap == null || !(newObjectMap is Dictionary<string, object>))
        {
            AddTweakableObjectToMap(tweakableObject, uID, objectType);
            return;
        }

        // Otherwise always apply our known tweak values
        ApplyNewObjectMapToObject(uID, objectType, newObjectMap as Dictionary<string, object>, tweakableObject);

        // APPLY A/B TESTING DELTA IF AVAILABLE

        if (_abData == null || !_abData.ContainsKey(objectType))
        {
                return;
        }

        // A/B values are applied second, so they win per member. For example, base Speed 5 and A/B
        // Speed 7 leave Speed at 7, while members absent from the A/B entry keep their base
        // values.
        Dictionary<string, object> abObjMap = (Dictionary<string, object>)_abData[objectType];
        object abUIDMap = null;

        if (abObjMap.TryGetValue(uID, out abUIDMap))
        {
            Dictionary<string, object> abNewObjectMap = (Dictionary<string, object>)abUIDMap;
            ApplyNewObjectMapToObject(uID, objectType, abNewObjectMap, tweakableObject);
        }
    }

    /// <summary>
    /// Walks from the runtime type up the BaseType chain, applying at each level the dictionary
    /// keyed by that class's short name. For example, Enemy : Unit with
    /// {"Enemy":{...},"Unit":{...}} applies Enemy's values, then Unit's, and stops at the first
    /// class with no key.
    /// </summary>
    private void ApplyNewObjectMapToObject(string uID, string objectType, Dictionary<string, object> objectMap, object tweakableObject)
    {
        System.Type currentType = tweakableObject.GetType();

        object currentObjectMap = null;

        // We iterate through base classes too to find exposed tweaks in base class definitions.
        while (currentType != null)
        {
            // Entries are looked up by the type's short Name, matching how the maps are keyed.
            // The walk stops at the first level with no dictionary entry, so
            // base-class values below a missing level are never applied.
            string typeName = currentType.Name;

            objectMap.TryGetValue(typeName, out currentObjectMap);
            Dictionary<string, object> currentObject = currentObjectMap as Dictionary<string, object>;

            if( currentObject == null )
            {
                break;
            }

            // Now apply all of the properties inside of the current object dictionary.
            foreach (KeyValuePair<string, object> kvp in currentObject)
            {
                // Keys that name no marked member at this level are silently skipped by
                // ApplyNewDataToObject.
                ApplyNewDataToObject(tweakableObject, currentType, kvp.Key, kvp.Value);
            }

            currentType = currentType.BaseType;
        }
    }

    /// <summary>
    /// Properties are searched before fields, and the first name match ends the call. A null value
    /// returns early, so data can never clear a member to null.
    /// </summary>
    private void ApplyNewDataToObject(object applyTo, System.Type applyToType, string property, object value)
    {
        // Bail out if we don't have a value to apply.
        if (applyTo == null || value == null)
        {
            return;
        }

        ReflectedData reflectedData = GetReflectedDataForType(applyToType);

        foreach (PropertyInfo propertyInfo in reflectedData.Properties)
        {
            if (propertyInfo.Name != property)
            {
                continue;
            }

            // The raw deserialized value is converted to the member's declared type before it is
            // compared or assigned.
            object baseValue = InspectorConversion.Convert(value, propertyInfo.PropertyType);
            object instanceValue = propertyInfo.GetValue(applyTo, null);

            // When MergeObjects merges in place the setter is not called; otherwise the converted
            // value replaces the member.
            if (!MergeObjects(instanceValue, baseValue))
            {
                propertyInfo.SetValue(applyTo, baseValue, null);
            }

            return;
        }

        foreach (FieldInfo fieldInfo in reflectedData.Fields)
        {
            if (fieldInfo.Name != property)
            {
                continue;
            }

            object baseValue = InspectorConversion.Convert(value, fieldInfo.FieldType);
            object instanceValue = fieldInfo.GetValue(applyTo);

            if (!MergeObjects(instanceValue, baseValue))
            {
                fieldInfo.SetValue(applyTo, baseValue);
            }

            return;
        }
        return;
    }

    /// <summary>
    /// Merges only when both values are dictionaries of the same runtime type: new entries are
    /// added or overwritten and none are removed. For example, existing {a:1,b:2} with new
    /// {b:3,c:4} becomes {a:1,b:3,c:4}. Returns false for a null existing value or for any other
    /// type, telling the caller to assign instead.
    /// </summary>
    static bool MergeObjects(object existingValue, object newValue)
    {
        if (existingValue == null)
            return false;

        Type type1 = existingValue.GetType();
        if (type1.IsGenericType && type1.GetGenericTypeDefinition() == typeof(Dictionary<,>).GetGenericTypeDefinition()
            && type1 == newValue.GetType() && type1.GetGenericArguments().SequenceEqual(newValue.GetType().GetGenericArguments()))
        {
            //type1 is dict<>
            IDictionary e = existingValue as IDictionary;
            IDictionary n = newValue as IDictionary;
            foreach(DictionaryEntry kvp in n)
            {
                e[kvp.Key] = kvp.Value;
            }
            return true;
        }
        return false;
    }

    public void RemoveTweakableObjectFromMap(string uID, string type)
    {
        // The indexer throws KeyNotFoundException when the type is missing. The null check only
        // covers a type entry that is not a dictionary, and a missing UID is simply a no-op.
        Dictionary<string, object> uIDObjectMap = _tweakObjectMap[type] as Dictionary<string, object>;

        if (uIDObjectMap == null)
        {
            return;
        }

        uIDObjectMap.Remove(uID);
    }

    /// <summary>
    /// Records a snapshot of the object's marked members as its defaults, all under the runtime
    /// type's short name, including inherited members. BuildObjectDictionary instead splits members
    /// by declaring class.
    /// </summary>
    private void AddTweakableObjectToMap(object tweakableObject, string uID, string type)
    {
        Dictionary<string, object> uIDObjectMap = _tweakObjectMap[type] as Dictionary<string, object>;

        if (uIDObjectMap == null)
        {
            return;
        }

        Dictionary<string, object> objectMap = new Dictionary<string, object>();
        // Dictionary.Add throws if the UID is already present, so callers only reach this when the
        // UID entry is missing or not a dictionary.
        uIDObjectMap.Add(uID, objectMap);

        // We add by type to support inheritance in the tweaking.
        Dictionary<string, object> defaultMap = new Dictionary<string, object>();

        // By convention, the object map is: uID to type dictionary that is named for the type to values map for that type.
        objectMap.Add(tweakableObject.GetType().Name, defaultMap);

        // This adds all of the default values in the base object to the tweakerSystem on the runtime object.
        
        ReflectedData reflectedData = GetReflectedDataForType(tweakableObject.GetType());

        foreach (PropertyInfo propertyInfo in reflectedData.Properties)
        {
            // Reference-type values are stored as the same instances the object holds, so a stored
            // dictionary and the member share contents.
            object propertyValue = propertyInfo.GetValue(tweakableObject, null);

            defaultMap.Add(propertyInfo.Name, propertyValue);
        }

        foreach (FieldInfo fieldInfo in reflectedData.Fields)
        {
            object fieldValue = fieldInfo.GetValue(tweakableObject);

            defaultMap.Add(fieldInfo.Name, fieldValue);
        }
    }

    /// <summary>
    /// True only when both the type key and the UID key exist.
    /// </summary>
    private bool HasLoadedTweakableTypeData(string uniqueID, string typeName)
    {
        if (!_tweakObjectMap.ContainsKey(typeName))
        {
            return false;
        }

        Dictionary<string, object> uIDObjectsMap = (Dictionary<string, object>)_tweakObjectMap[typeName];

        return uIDObjectsMap.ContainsKey(uniqueID);
    }

    private void LoadTweakableDataForObject(string uniqueID, string typeName)
    {
        // DataIsAvailableForObject returns false on these platforms unless the data is already in
        // memory, so callers can check before registering.
        if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            throw new Exception(string.Format("Web Player cannot load tweak data on demand, trying to load UID {0} of type {1}", uniqueID, typeName));
        }

        // The loader is built over the current maps, but only the object map is taken back, so the
        // A/B map is not updated by an on-demand load.
        TweakDataLoader tweakerSystemLoader = TweakLoaderFactory.NewLoader(_tweakObjectMap, _abData);

        tweakerSystemLoader.LoadFile(typeName, uniqueID);

        _tweakObjectMap = tweakerSystemLoader.TweakData;
    }

    public bool DataIsAvailableForObject(string uniqueID, string typeName)
    {
        // Checks memory first, then asks a fresh loader whether a file exists, without loading it.
        if (HasLoadedTweakableTypeData(uniqueID, typeName))
        {
            return true;
        }

        return TweakDataCanBeLoadedForObject(uniqueID, typeName);
    }

    private bool TweakDataCanBeLoadedForObject(string uniqueID, string typeName)
    {
        // Only for non-webplayer.
        if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            return false;
        }

        TweakDataLoader tweakerSystemLoader = TweakLoaderFactory.NewLoader(_tweakObjectMap, _abData);

        return tweakerSystemLoader.CanLoadFile(typeName, uniqueID);
    }

    /// <summary>
    /// Matches UIDs with * and ? wildcards. Regex.Escape turns them into \* and \?, which become .*
    /// and ., anchored with ^ and $. For example, "enemy_*" matches "enemy_01" but not
    /// "boss_enemy_01". The first match in dictionary enumeration order wins, and on failure the
    /// out value is an empty string.
    /// </summary>
    public bool TryGetUniqueIDMatching(string search, string typeName, out string matchingUniqueID)
    {
        matchingUniqueID = string.Empty;

        // The type is missing.
        if (!_tweakObjectMap.ContainsKey(typeName))
        {
            return false;
        }

        Dictionary<string, object> uIDObjectMap = (Dictionary<string, object>)_tweakObjectMap[typeName];

        string searchTerm = string.Format("^{0}$", Regex.Escape(search).Replace("\\*", ".*").Replace("\\?", "."));
        Regex rg = new Regex(searchTerm);
        foreach (KeyValuePair<string, object> uIDMap in uIDObjectMap)
        {
            if (rg.IsMatch(uIDMap.Key))
            {
                matchingUniqueID = uIDMap.Key;
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Builds {uID: {declaring class name: {member: value}}}, grouping members by the class that
    /// declares them, so the result has the layout the base-class walk reads. For example, Enemy
    /// declaring hp and Unit declaring speed gives {"e1":{"Enemy":{"hp":..},"Unit":{"speed":..}}}.
    /// </summary>
    private Dictionary<string, object> BuildObjectDictionary(string uID, object objectToSerialize)
    {
        Dictionary<string, object> objMap = new Dictionary<string, object>();

        ReflectedData reflectedData = GetReflectedDataForType(objectToSerialize.GetType());

        foreach (PropertyInfo property in reflectedData.Properties)
        {
            string typeString = property.DeclaringType.Name;
            if (!objMap.ContainsKey(typeString))
            {
                Dictionary<string, object> typedObjMap = new Dictionary<string, object>();
                objMap.Add(typeString, typedObjMap);
            }

            Dictionary<string, object> typedObjMap2 = (Dictionary<string, object>)objMap[typeString];

            object val = property.GetValue(objectToSerialize, null);

            typedObjMap2.Add(property.Name, val);
        }

        foreach (FieldInfo fieldInfo in reflectedData.Fields)
        {
            string typeString = fieldInfo.DeclaringType.Name;
            if (!objMap.ContainsKey(typeString))
            {
                Dictionary<string, object> typedObjMap = new Dictionary<string, object>();
                objMap.Add(typeString, typedObjMap);
            }

            Dictionary<string, object> typedObjMap2 = (Dictionary<string, object>)objMap[typeString];

            object val = fieldInfo.GetValue(objectToSerialize);

            typedObjMap2.Add(fieldInfo.Name, val);
        }

        Dictionary<string, object> profilerJSON = new Dictionary<string, object>
        {
            {uID, objMap}
        };

        return profilerJSON;
    }

    /// <summary>
    /// Compares incoming data of the type → UID → class → member shape with the store. A UID the
    /// store lacks is included whole. For a known UID, only members whose serialized values differ
    /// are kept, and empty levels are dropped, so an identical input yields an empty dictionary.
    /// </summary>
    public Dictionary<string, object> GetDelta(Dictionary<string, object> newData)
    {
        Dictionary<string, object> delta = new Dictionary<string, object>();

        foreach (KeyValuePair<string, object> record in newData) // traverse object types
        {
            Dictionary<string, object> recordValue = (Dictionary<string, object>)record.Value;
            // Every type key in newData must already exist in the store, because the indexer
            // throws otherwise.
            Dictionary<string, object> objectInstance = _tweakObjectMap[record.Key] as Dictionary<string, object>;
            Dictionary<string, object> objDelta = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> obj in recordValue) // traverse object uids
            {
                Dictionary<string, object> objValue = (Dictionary<string, object>)obj.Value;

                if (!objectInstance.ContainsKey(obj.Key))
                {
                    objDelta.Add(obj.Key, objValue);
                    continue;
                }

                Dictionary<string, object> instanceObjValue = (Dictionary<string, object>)objectInstance[obj.Key];
                Dictionary<string, object> fieldDelta = new Dictionary<string, object>();

                foreach (KeyValuePair<string, object> field in objValue) // traverse fields
                {
                    Dictionary<string, object> fieldValue = (Dictionary<string, object>)field.Value;
                    Dictionary<string, object> pairDelta = new Dictionary<string, object>();
                    // For a known UID, each incoming class name must already be stored, or this
                    // indexer throws.
                    Dictionary<string, object> instanceFieldValue = (Dictionary<string, object>)instanceObjValue[field.Key];

                    foreach (KeyValuePair<string, object> instance in fieldValue)
                    {
                        // Members that are new to a known UID are not part of the delta; only
                        // changed existing values are.
                        if (instanceFieldValue.ContainsKey(instance.Key))
                        {
                            object oldSerializedValue = instanceFieldValue[instance.Key];
                            object newSerializedValue = instance.Value;

                            if (!TweakDataUtil.CompareSerialized(newSerializedValue, oldSerializedValue))
                            {
                                pairDelta.Add(instance.Key, instance.Value);
                            }
                        }
                    }

                    if (pairDelta.Count > 0)
                    {
                        fieldDelta.Add(field.Key, pairDelta);
                    }
                }

                if (fieldDelta.Count > 0)
                {
                    objDelta.Add(obj.Key, fieldDelta);
                }
            }

            if (objDelta.Count > 0)
            {
                delta.Add(record.Key, objDelta);
            }
        }

        return delta;
    }

    /// <summary>
    /// Expects JSON in the SerializeWithType shape {type: {uID: {class: {member: value}}}} and
    /// reads only the first entry at each of the top two levels. The class is created through
    /// Activator, so it needs a parameterless constructor and a name Type.GetType can resolve.
    /// </summary>
    public object DeSerialize(string json, string type, string className)
    {
        object deserializedObj = Json.Deserialize(json);

        Dictionary<string, object> deserializedMap = deserializedObj as Dictionary<string, object>;
        Dictionary<string, object> pairMap = deserializedMap.First().Value as Dictionary<string, object>;

        string outID = pairMap.First().Key;
        Dictionary<string, object> outMap = pairMap.First().Value as Dictionary<string, object>;

        var target = Activator.CreateInstance(System.Type.GetType(className));

        ApplyNewObjectMapToObject(outID, type, outMap, target);

        return target;
    }

    /// <summary>
    /// Produces {uID: {...}} without the type level. The outer level that DeSerialize skips comes
    /// from SerializeWithType, not from this method.
    /// </summary>
    public string Serialize(string uID, object objectToSerialize)
    {
        Dictionary<string, object> objectDictionary = BuildObjectDictionary(uID, objectToSerialize);
        string serialized = TweakDataUtil.Serialize(objectDictionary, true);
        return serialized;
    }

    /// <summary>
    /// Wraps the object dictionary under the given type key, giving the layout DeSerialize reads
    /// back.
    /// </summary>
    public string SerializeWithType(string uID, string type, object objectToSerialize)
    {
        Dictionary<string, object> pair = BuildObjectDictionary(uID, objectToSerialize);

        Dictionary<string, object> typedPair = new Dictionary<string, object>
        {
            {type, pair}
        };

        return TweakDataUtil.Serialize(typedPair, true);
    }
}
