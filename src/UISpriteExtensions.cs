/*
 * Computes a sprite's size in pixels from its outer UV rectangle and atlas pixel size, signed to
 * match any mirroring in its local scale.
 */
using UnityEngine;

public static class UISpriteExtensions
{
    public static Vector2 GetPixelSize(this UISprite uiSprite)
    {
        Rect rect = NGUIMath.ConvertToPixels(uiSprite.outerUV, uiSprite.mainTexture.width, uiSprite.mainTexture.height, true);
        float pixelSize = uiSprite.atlas.pixelSize;
        return new Vector2(Mathf.RoundToInt(rect.width * pixelSize) * Mathf.Sign(uiSprite.cachedTransform.localScale.x), Mathf.RoundToInt(rect.height * pixelSize) * Mathf.Sign(uiSprite.cachedTransform.localScale.y));
    }
}
