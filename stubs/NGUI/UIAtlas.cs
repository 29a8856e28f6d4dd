// Stand-in for NGUI's UIAtlas and UIFont (art is blank here: an atlas hands out blank sprites, a font estimates text size).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIAtlas : MonoBehaviour {
    [Serializable]
    public class Sprite {
        public string name = "";
        // Rectangles in pixels of the atlas texture, origin top-left as in NGUI.
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
        public Rect inner = new Rect(0f, 0f, 1f, 1f);
    }

    [SerializeField] Material material;
    [SerializeField] List<Sprite> sprites = new List<Sprite>();
    [SerializeField] float mPixelSize = 1f;
    Texture mBlank;

    public Material spriteMaterial { get { return material; } set { material = value; } }

    public List<Sprite> spriteList { get { return sprites; } set { sprites = value ?? new List<Sprite>(); } }

    public float pixelSize { get { return mPixelSize; } set { mPixelSize = Mathf.Clamp(value, 0.25f, 4f); } }

    // The material's texture, or a blank one when the atlas has none.
    public Texture texture {
        get {
            if (material != null && material.mainTexture != null) return material.mainTexture;
            if (mBlank == null) mBlank = new Texture2D(64, 64);
            return mBlank;
        }
    }

    // The sprite of that name; an unknown name gets a blank sprite covering the whole texture.
    public Sprite GetSprite(string name) {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (Sprite s in sprites) if (s.name == name) return s;
        Texture tex = texture;
        Sprite blank = new Sprite();
        blank.name = name;
        blank.outer = new Rect(0f, 0f, tex.width, tex.height);
        blank.inner = blank.outer;
        sprites.Add(blank);
        return blank;
    }
}

public class UIFont : MonoBehaviour {
    public enum SymbolStyle { None, Uncolored, Colored }

    [SerializeField] Material mMat;
    [SerializeField] int mSize = 20;

    public Material material { get { return mMat; } set { mMat = value; } }

    // Line height in pixels.
    public int size { get { return mSize; } set { mSize = value; } }

    static readonly Regex ColorCodes = new Regex(@"\[[0-9a-fA-F]{6}\]|\[-\]");

    // Printed size in font units (multiplied by the label's scale it gives pixels): there are no
    // glyph metrics here, so each character is taken as half a line height wide and each line as
    // one unit high. With encoding, NGUI colour codes ([rrggbb], [-]) take no room.
    public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle) {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        if (encoding) text = ColorCodes.Replace(text, "");
        string[] lines = text.Split('\n');
        int longest = 0;
        foreach (string l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
        return new Vector2(longest * 0.5f, lines.Length);
    }
}
