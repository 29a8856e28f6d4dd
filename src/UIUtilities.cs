using UnityEngine;

/// <summary>
/// Helpers for full-screen UI textures.
/// </summary>
public static class UIUtilities
{
    /// <summary>
    /// The local scale (NGUI sizes widgets by scale) that makes a texture cover the whole screen
    /// with its central visibleWidth x visibleHeight area: that area fills the screen on the axis
    /// where it is tighter and overhangs on the other; the rest of the texture is margin. With no
    /// texture the visible area is taken as the whole texture.
    /// </summary>
    public static Vector3 GetAdjustedScaleForVisibleArea(Texture texture, float visibleWidth, float visibleHeight)
    {
        float textureWidth = texture != null && texture.width > 0 ? texture.width : visibleWidth;
        float textureHeight = texture != null && texture.height > 0 ? texture.height : visibleHeight;
        if (visibleWidth <= 0f || visibleHeight <= 0f)
        {
            return new Vector3(textureWidth, textureHeight, 1f);
        }
        float factor = Mathf.Max(Screen.width / visibleWidth, Screen.height / visibleHeight);
        return new Vector3(textureWidth * factor, textureHeight * factor, 1f);
    }

    /// <summary>
    /// A width x height texture filled with one colour.
    /// </summary>
    public static Texture2D CreateTexture(int width, int height, Color colour)
    {
        Texture2D texture = new Texture2D(width, height);
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = colour;
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}
