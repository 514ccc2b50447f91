using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A camera of its own that renders only the text tool's canvas, so the typed text can be turned
/// into a texture.
/// </summary>
public class TextToolCamera : MonoBehaviour
{
    public static TextToolCamera instance;

    public Text CanvasText;

    Camera textCamera;

    void Awake()
    {
        instance = this;
        textCamera = GetComponent<Camera>();
    }

    public void SetText(string text)
    {
        CanvasText.text = text;
    }

    /// <summary>
    /// Renders the text and returns it cropped to the pixels drawn; null when the text is empty or
    /// draws nothing.
    /// </summary>
    public Texture2D GetTextTexture()
    {
        if (string.IsNullOrEmpty(CanvasText.text)) return null;

        int width = Screen.width;
        int height = Screen.height;
        var renderTexture = new RenderTexture(width, height, 24);
        textCamera.targetTexture = renderTexture;
        textCamera.Render();
        textCamera.targetTexture = null;

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        var full = new Texture2D(width, height, TextureFormat.RGBA32, false);
        full.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
        full.Apply();
        RenderTexture.active = previous;
        Destroy(renderTexture);

        Color32[] pixels = full.GetPixels32();
        int minX = width, minY = height, maxX = -1, maxY = -1;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (pixels[y * width + x].a == 0) continue;
                minX = Mathf.Min(minX, x);
                maxX = Mathf.Max(maxX, x);
                minY = Mathf.Min(minY, y);
                maxY = Mathf.Max(maxY, y);
            }
        }
        Destroy(full);
        if (maxX < 0) return null;

        int cropWidth = maxX - minX + 1;
        int cropHeight = maxY - minY + 1;
        var cropped = new Color32[cropWidth * cropHeight];
        for (int y = 0; y < cropHeight; y++)
        {
            System.Array.Copy(pixels, (minY + y) * width + minX, cropped, y * cropWidth, cropWidth);
        }

        var result = new Texture2D(cropWidth, cropHeight, TextureFormat.RGBA32, false);
        result.SetPixels32(cropped);
        result.Apply();
        return result;
    }
}
