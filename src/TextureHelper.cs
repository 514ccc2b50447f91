using System;
using System.IO;
using UnityEngine;

public static class TextureHelper
{
    /// <summary>
    /// Writes the texture as a PNG under a new unique name into that folder of the data folder (an
    /// empty folder name: the data folder itself) and returns its full path.
    /// </summary>
    public static string SaveTexture(Texture2D tex, string folder)
    {
        string directory = Path.Combine(Application.persistentDataPath, folder);
        Directory.CreateDirectory(directory);
        string path = Path.GetFullPath(Path.Combine(directory, Guid.NewGuid().ToString("N") + ".png"));
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    /// <summary>
    /// Throws when the file cannot be read; returns null when it holds no picture.
    /// </summary>
    public static Texture2D LoadTexture(string path)
    {
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        return tex.LoadImage(File.ReadAllBytes(path)) ? tex : null;
    }

    public static void ClearTexturesFromPath(string folder)
    {
        string directory = Path.Combine(Application.persistentDataPath, folder);
        if (!Directory.Exists(directory)) return;
        foreach (string file in Directory.GetFiles(directory))
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Blends the watermark, by its alpha, into the image's bottom-right corner.
    /// </summary>
    public static void AddWatermark(Texture2D image, Texture2D watermark)
    {
        int startX = image.width - watermark.width;
        for (int y = 0; y < watermark.height && y < image.height; y++)
        {
            for (int x = 0; x < watermark.width; x++)
            {
                int imageX = startX + x;
                if (imageX < 0) continue;
                Color mark = watermark.GetPixel(x, y);
                Color under = image.GetPixel(imageX, y);
                image.SetPixel(imageX, y, Color.Lerp(under, new Color(mark.r, mark.g, mark.b, under.a), mark.a));
            }
        }
        image.Apply();
    }
}
