// The start: plays the engine's player. Builds the scene, then runs frames from commands typed on
// standard input, one a line (see README). The phone's dialogs read their answer as the next line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player
{
    public const float FrameTime = 1f / 60f;
    public readonly Scene Scene;
    public bool Quit { get; private set; }

    public Player(Scene scene) { Scene = scene; }

    public static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var platform = RuntimePlatform.Android;
        string data = "data", webcam = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--platform": platform = Enum.Parse<RuntimePlatform>(args[i + 1]); break;
                case "--data": data = args[i + 1]; break;
                case "--webcam": webcam = Path.GetFullPath(args[i + 1]); break;
                default: Console.Error.WriteLine("usage: player [--platform NAME] [--data DIR] [--webcam FILE]"); return 2;
            }
        }
        new Player(Scene.Build(platform, data, webcam)).RunAll();
        return 0;
    }

    /// <summary>Runs the commands of standard input until quit or its end, then quits as the phone would.</summary>
    public void RunAll()
    {
        string line;
        while (!Quit && (line = Console.ReadLine()) != null) Run(line);
        if (!Quit) Stop();
    }

    void Stop()
    {
        Quit = true;
        EngineLoop.Quit();
    }

    public void Run(string line)
    {
        int hash = line.IndexOf('#');
        var words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
        Func<int, int> finger = i => words.Length > i ? int.Parse(words[i]) : 0;
        int frames = 1;
        switch (words[0])
        {
            case "tap": Tap(words[1]); break;
            case "down":
            case "move": Input.SetFinger(finger(3), new Vector2(number(1), number(2))); break;
            case "up": Input.LiftFinger(finger(1)); break;
            case "scroll": Input.Scroll(number(1)); break;
            case "key": Input.PressKey(Enum.Parse<KeyCode>(words[1])); break;
            case "wait": frames = Math.Max(1, (int)Math.Round(number(1) / FrameTime)); break;
            case "pause": EngineLoop.Pause(true); break;
            case "resume": EngineLoop.Pause(false); break;
            case "show": Show(); break;
            case "screenshot": Screenshot(words[1]); break;
            case "quit": Stop(); return;
            default: Console.WriteLine("unknown command: " + words[0]); return;
        }
        for (int i = 0; i < frames && !Quit; i++)
        {
            EngineLoop.Frame(FrameTime);
            if (EngineLoop.QuitRequested) Stop();
        }
    }

    /// <summary>Clicks the object as the event system would: only an active, enabled raycast target.</summary>
    void Tap(string name)
    {
        var go = Scene.Find(name);
        var graphic = go?.GetComponent<Graphic>();
        if (go == null || !go.activeInHierarchy || graphic == null || !graphic.enabled || !graphic.raycastTarget)
        {
            Console.WriteLine("tap " + name + ": nothing to tap");
            return;
        }
        foreach (var handler in go.GetComponents().OfType<IPointerClickHandler>().ToList())
        {
            handler.OnPointerClick(new PointerEventData { position = graphic.rectTransform.position });
        }
    }

    void Show()
    {
        foreach (var go in EngineLoop.Objects.Where(o => o.activeInHierarchy && o.transform is RectTransform))
        {
            var text = go.GetComponent<Text>();
            if (text != null) Console.WriteLine("text " + go.name + ": " + text.text);
            var image = go.GetComponent<Image>();
            if (go.GetComponents().OfType<IPointerClickHandler>().Any() && image != null)
            {
                Console.WriteLine("button " + go.name + (image.enabled ? "" : " (hidden)") + ": " + image.sprite?.name);
            }
        }
        for (int i = 0; i < Scene.Main.AllImages.Count; i++)
        {
            var img = Scene.Main.AllImages[i];
            var t = img.transform;
            var tex = img.SpriteRenderer.sprite.texture;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "image {0} id={1} pos={2} scale={3} rot={4:F1} size={5}x{6}",
                i, img.UniqueId, t.position, t.localScale, t.localEulerAngles.z, tex.width, tex.height));
        }
    }

    void Screenshot(string file)
    {
        var camera = Camera.main;
        var target = new RenderTexture(Screen.width, Screen.height, 24);
        camera.targetTexture = target;
        camera.Render();
        camera.targetTexture = null;
        var previous = RenderTexture.active;
        RenderTexture.active = target;
        var shot = new Texture2D(Screen.width, Screen.height);
        shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        RenderTexture.active = previous;
        File.WriteAllBytes(file, shot.EncodeToPNG());
        Console.WriteLine("screenshot " + Path.GetFullPath(file));
    }
}
