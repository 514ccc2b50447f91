// Replacement for the phone plugin. The phone's dialogs read their answer as the next line of
// standard input: a picture's path (empty: cancel); alerts and the rate prompt are printed and
// answered with their first button.
using System;
using System.IO;
using UnityEngine;

public static class NativeToolkit
{
    public static event Action<Texture2D, string> OnImagePicked;
    public static event Action<Texture2D, string> OnCameraShotComplete;

    public static void PickImage() { Answer("Pick an image", OnImagePicked); }
    public static void TakeCameraShot() { Answer("Take a photo", OnCameraShotComplete); }

    static void Answer(string dialog, Action<Texture2D, string> handler)
    {
        Console.WriteLine(dialog + ": path of a picture (empty line: cancel)?");
        string path = (Console.ReadLine() ?? string.Empty).Trim();
        var texture = new Texture2D(2, 2);
        if (path.Length == 0 || !File.Exists(path) || !texture.LoadImage(File.ReadAllBytes(path)))
        {
            handler?.Invoke(null, "Cancelled");
            return;
        }
        handler?.Invoke(texture, path);
    }

    /// <summary>Saves the picture into the Gallery folder of the data folder.</summary>
    public static bool SaveImage(Texture2D texture, string fileName, string fileType = "jpg")
    {
        string folder = Path.Combine(Application.persistentDataPath, "Gallery");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, fileName);
        File.WriteAllBytes(path, texture.EncodeToPNG());
        Console.WriteLine("Saved to gallery: " + path);
        return true;
    }

    public static void ShowAlert(string title, string message, Action<bool> callback = null, string btnText = "OK")
    {
        Console.WriteLine("Alert: " + title + " | " + message + " [" + btnText + "]");
        callback?.Invoke(true);
    }

    public static void RateApp(string title, string message, string positiveBtnText, string neutralBtnText, string negativeBtnText, string appleId, Action<string> callback)
    {
        Console.WriteLine("Rate prompt: " + title + " | " + message + " [" + positiveBtnText + "] [" + neutralBtnText + "] [" + negativeBtnText + "]");
        callback?.Invoke(positiveBtnText);
    }

    internal static void Reset()
    {
        OnImagePicked = null;
        OnCameraShotComplete = null;
    }
}
