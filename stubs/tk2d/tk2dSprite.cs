// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite) and sprite collections (tk2dSpriteCollectionData); art is blank, a sprite holds its collection, sprite id/name and colour.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition {
    public string name = "";
}

public class tk2dSpriteCollectionData : MonoBehaviour {
    public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

    // Index of the sprite of that name, -1 when the collection has none.
    public int GetSpriteIdByName(string name) {
        for (int i = 0; i < spriteDefinitions.Count; i++) if (spriteDefinitions[i].name == name) return i;
        return -1;
    }
}

public class tk2dBaseSprite : MonoBehaviour {
    tk2dSpriteCollectionData mCollection;
    [SerializeField] int mSpriteId = -1;
    [SerializeField] string mSpriteName = "";
    [SerializeField] Color mColor = Color.white;

    public tk2dSpriteCollectionData Collection { get { return mCollection; } set { mCollection = value; } }

    public int spriteId {
        get { return mSpriteId; }
        set {
            mSpriteId = value;
            if (mCollection != null && value >= 0 && value < mCollection.spriteDefinitions.Count) mSpriteName = mCollection.spriteDefinitions[value].name;
        }
    }

    // The name last set (also kept when the blank collection does not list it).
    public string spriteName { get { return mSpriteName; } }

    public Color color { get { return mColor; } set { mColor = value; } }

    public bool SetSprite(string name) {
        mSpriteName = name ?? "";
        mSpriteId = mCollection != null ? mCollection.GetSpriteIdByName(mSpriteName) : -1;
        return mSpriteId >= 0;
    }

    public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }
}

public class tk2dSprite : tk2dBaseSprite {
}
