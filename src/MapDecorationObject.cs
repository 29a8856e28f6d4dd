using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// This is used to see what spriteCollections are being used exactly.
/// Decoration sprites placed under a MapDecorationObject can come from several atlases,
/// so this collects every sprite collection used by the sprites beneath this object.
/// </summary>
public class MapDecorationObject : MonoBehaviour
{
    #region Private
    private List<tk2dSpriteCollectionData> _usedCollections;
    #endregion

    /// <summary>
    /// This will create a list of all collections that are being used in this object.
    /// it will not add duplicates so you can use this to get a list of aatlases you need to reference.
    /// 
    /// Note: it is cached after the first call
    /// </summary>
    /// <returns></returns>
    public List<tk2dSpriteCollectionData> GetAllUsedCollections()
    {
        //if we already created _usedCollections don't create it again, just return it
        if (_usedCollections != null)
        {
            // Cached after the first call, so sprites added or removed beneath this object later
            // are not reflected.
            return _usedCollections;
        }
        _usedCollections = new List<tk2dSpriteCollectionData>();

        //Get all sprites in children
        tk2dSprite[] decorationSprites = GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite sprite in decorationSprites)
        {
            //create a list of all the sprite collections being used in this object
            if (!_usedCollections.Contains(sprite.Collection))
            {
                _usedCollections.Add(sprite.Collection);
            }
        }
        return _usedCollections;
    }
}
