/*
 * Builds a fresh scene for each test in its own data folder, captures everything written to the
 * console into a log the tests search, and feeds player commands through standard input so the
 * phone's dialogs read their answers from the same script. Test parallelism is off for the
 * assembly because the console and static state are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The app as the player starts it, in a data folder of its own, driven by player commands.</summary>
sealed class App : IDisposable
{
    public readonly string Data;
    public readonly Player Player;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    public App(RuntimePlatform platform = RuntimePlatform.Android, string data = null, string webcam = null)
    {
        // With no folder given a new temp folder is made; passing an earlier App's folder lets a
        // second App start from what the first saved.
        Data = data ?? Directory.CreateTempSubdirectory("collage").FullName;
        foreach (var name in new[] { "storeController", "storeExtensionProvider" })
        {
            // These private static store fields are cleared so the scene starts without a store
            // from an earlier test.
            typeof(Purchaser).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        Console.SetOut(log);
        Player = new Player(Scene.Build(platform, Data, webcam));
    }

    public MainController Main { get { return Player.Scene.Main; } }
    public string Log { get { return log.ToString(); } }
    public GameObject Find(string name) { return Player.Scene.Find(name); }
    public bool Shown(string name) { return Find(name).activeInHierarchy; }

    /// <summary>Runs player commands; the phone's dialogs read their answers from the same lines.</summary>
    public App Run(string script)
    {
        Console.SetIn(new StringReader(script));
        string line;
        while (!Player.Quit && (line = Console.ReadLine()) != null) Player.Run(line);
        return this;
    }

    /// <summary>Adds a picture from the gallery and lets it grow.</summary>
    public App Add(string picture) { return Run("tap PlusButton\ntap GalleryButton\n" + picture + "\nwait 1"); }

    public static Texture2D Filled(int width, int height, Color color)
    {
        var tex = new Texture2D(width, height);
        tex.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
        return tex;
    }

    public static string Picture(int width, int height, Color color)
    {
        var tex = Filled(width, height, color);
        string path = Path.Combine(Path.GetTempPath(), "collage-" + width + "x" + height + "-" + Guid.NewGuid().ToString("N") + ".png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }
}
