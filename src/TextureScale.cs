using UnityEngine;

public static class TextureScale
{
    /// <summary>
    /// Resizes the texture in place with bilinear filtering.
    /// </summary>
    public static void Bilinear(Texture2D tex, int width, int height)
    {
        Color[] source = tex.GetPixels();
        int sourceWidth = tex.width;
        int sourceHeight = tex.height;
        var result = new Color[width * height];
        float ratioX = width > 1 ? (sourceWidth - 1f) / (width - 1f) : 0f;
        float ratioY = height > 1 ? (sourceHeight - 1f) / (height - 1f) : 0f;

        for (int y = 0; y < height; y++)
        {
            float sy = y * ratioY;
            int y0 = Mathf.FloorToInt(sy);
            int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);
            float fy = sy - y0;
            for (int x = 0; x < width; x++)
            {
                float sx = x * ratioX;
                int x0 = Mathf.FloorToInt(sx);
                int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);
                float fx = sx - x0;
                Color bottom = Color.Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], fx);
                Color top = Color.Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], fx);
                result[y * width + x] = Color.Lerp(bottom, top, fy);
            }
        }

        tex.Reinitialize(width, height);
        tex.SetPixels(result);
        tex.Apply();
    }

    /// <summary>
    /// Shrinks the texture in place, keeping its aspect, when its longer side is over max.
    /// </summary>
    public static void ScaleTextureToMaxSize(Texture2D tex, int max)
    {
        int longer = Mathf.Max(tex.width, tex.height);
        if (longer <= max) return;

        float factor = (float)max / longer;
        Bilinear(tex, Mathf.Max(1, Mathf.RoundToInt(tex.width * factor)), Mathf.Max(1, Mathf.RoundToInt(tex.height * factor)));
    }
}
