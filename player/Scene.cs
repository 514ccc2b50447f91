// The scene, built in code as the engine would load it: every object of the app with its fields set,
// then Awake for all, MainController last. All art is blank placeholder textures.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public MainController Main;
    readonly GameObject canvas;

    Scene()
    {
        EngineLoop.BeginSceneLoad();
        canvas = GameObject.CreateUI("Canvas");
        canvas.AddComponent<Canvas>();

        var prefabs = new GameObject("PrefabManager").AddComponent<PrefabManager>();
        prefabs.CutLinePrefabWhite = LinePrefab("CutLineWhite");
        prefabs.CutLinePrefabBlack = LinePrefab("CutLineBlack");
        new GameObject("Purchaser").AddComponent<Purchaser>();
        var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        sound.ToolSound = Clip("tool");
        sound.OpenContext = Clip("open");
        sound.CloseContext = Clip("close");
        sound.ScissorSounds = new[] { Clip("scissor1"), Clip("scissor2"), Clip("scissor3") };
        new GameObject("InputController").AddComponent<InputController>();
        new GameObject("AdManager").AddComponent<AdManager>();
        new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
        BuildTextToolCamera();
        BuildUI();

        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 0f, -10f);
        var cam = camera.AddComponent<Camera>();
        cam.orthographicSize = 5f;
        cam.backgroundColor = new Color(0.9f, 0.9f, 0.9f, 1f);
        var filters = camera.AddComponent<FilterController>();
        filters.FilterMaterials = new List<Material> { null, new Material("sepia"), new Material("grey"), new Material("warm") };
        Main = camera.AddComponent<MainController>();
        BindMain();
        EngineLoop.EndSceneLoad();
    }

    /// <summary>Sets the platform, data folder and webcam picture, then loads the scene.</summary>
    public static Scene Build(RuntimePlatform platform, string dataFolder, string webcamFile)
    {
        EngineLoop.Reset();
        Application.platform = platform;
        Application.persistentDataPath = System.IO.Path.GetFullPath(dataFolder);
        WebCamTexture.DeviceFile = webcamFile;
        return new Scene();
    }

    /// <summary>The live object of that name, preferring one active in the hierarchy.</summary>
    public GameObject Find(string name)
    {
        var all = EngineLoop.Objects.Where(o => o.name == name).ToList();
        return all.FirstOrDefault(o => o.activeInHierarchy) ?? all.FirstOrDefault();
    }

    static Texture2D Blank(int width, int height, Color color)
    {
        var tex = new Texture2D(width, height);
        tex.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
        tex.Apply();
        return tex;
    }

    static Sprite Art(string name, int width = 64, int height = 64)
    {
        var sprite = Sprite.Create(Blank(width, height, Color.white), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }

    static AudioClip Clip(string name) { return new AudioClip { name = name }; }

    static LineRenderer LinePrefab(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var line = go.AddComponent<LineRenderer>();
        line.sharedMaterial = new Material("cutline");
        return line;
    }

    void BuildTextToolCamera()
    {
        var go = new GameObject("TextToolCamera");
        var cam = go.AddComponent<Camera>();
        cam.backgroundColor = Color.clear;
        cam.cullingMask = 0;
        var tool = go.AddComponent<TextToolCamera>();
        var textCanvas = GameObject.CreateUI("TextCanvas");
        textCanvas.AddComponent<Canvas>().worldCamera = cam;
        tool.CanvasText = Label("CanvasText", textCanvas, 270, 480, string.Empty);
        tool.CanvasText.fontSize = 60;
        tool.CanvasText.color = Color.black;
    }

    GameObject UI(string name, GameObject parent, float x, float y, float width = 80, float height = 80, bool active = true)
    {
        var go = GameObject.CreateUI(name);
        go.transform.SetParent((parent ?? canvas).transform, false);
        go.transform.position = new Vector3(x, y, 0f);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        go.SetActive(active);
        return go;
    }

    CustomButton Button(string name, GameObject parent, float x, float y)
    {
        var go = UI(name, parent, x, y);
        go.AddComponent<Image>().sprite = Art(name);
        return go.AddComponent<CustomButton>();
    }

    Text Label(string name, GameObject parent, float x, float y, string text)
    {
        var label = UI(name, parent, x, y, 300, 40).AddComponent<Text>();
        label.text = text;
        label.raycastTarget = false;
        return label;
    }

    void BuildUI()
    {
        UI("ScreenPart", null, 270, 470, 500, 620);
        Button("HamburgerButton", null, 40, 920);
        Label("ActiveToolText", null, 270, 920, string.Empty);
        Button("UndoButton", null, 420, 920);
        var share = Button("ShareButton", null, 500, 920);
        var loading = share.gameObject.AddComponent<LoadingAnimation>();
        loading.DefaultSprite = share.Image.sprite;
        loading.LoadingSprite = Art("loading");
        loading.RotationTime = 0.1f;
        loading.RotationAmount = -45f;
        loading.enabled = false;
        foreach (var (name, x) in new[] { ("HandButton", 45), ("CopyButton", 120), ("CropButton", 195), ("DeleteButton", 270), ("MirrorToolButton", 345), ("FilterToolButton", 420) })
        {
            Button(name, null, x, 60);
        }
        Button("PlusButton", null, 495, 60).gameObject.AddComponent<Wobble>();
        Label("PickImageText", null, 270, 820, "pick an image").gameObject.AddComponent<BlinkText>();
        UI("SelectionImage", null, 45, 60).AddComponent<Image>().raycastTarget = false;

        var plusMenu = UI("PlusContextMenu", null, 420, 260, 200, 300);
        Button("TakePhotoButton", plusMenu, 420, 360);
        Button("GalleryButton", plusMenu, 420, 280);
        Button("TextToolButton", plusMenu, 420, 200);
        Label("ImageLimitText", UI("ImageLimitGroup", plusMenu, 420, 130), 420, 130, string.Empty);
        var limitMenu = UI("ImageLimitReachedMenu", null, 270, 480, 400, 300);
        Label("ImageLimitTextInMenu", limitMenu, 270, 560, string.Empty);
        Button("WatchAdButton", limitMenu, 200, 440);
        Button("BuyAppButton", limitMenu, 340, 440);
        Button("AndroidShareButton", UI("AndroidShareContextMenu", null, 270, 480, 300, 200), 270, 480);
        Button("BoughtPremiumButton", UI("BoughtPremiumMenu", null, 270, 480, 300, 200), 270, 480);

        var sidebar = UI("Sidebar", null, 120, 480, 240, 960, false);
        sidebar.AddComponent<Sidebar>();
        Button("ClearButton", sidebar, 120, 800);
        Button("RestorePurchaseButton", sidebar, 120, 700);
        Button("BuyPremiumSidebar", sidebar, 120, 600);
        Button("AboutAldetroButton", sidebar, 120, 500);

        var watermarkObject = UI("Watermark", null, 460, 180, 200, 50);
        var watermark = watermarkObject.AddComponent<Watermark>();
        watermark.WatermarkImage = watermarkObject.AddComponent<Image>();
        watermark.WatermarkSprite = Art("watermark", 200, 50);
        watermark.WatermarkImage.sprite = watermark.WatermarkSprite;
        var watermarkMenu = UI("WatermarkContextMenu", null, 400, 260, 240, 120, false);
        watermark.WatermarkContextMenu = (RectTransform)watermarkMenu.transform;
        Button("WatermarkBuyButton", watermarkMenu, 400, 260);
    }

    /// <summary>Every UI field of MainController is bound to the object named as the field.</summary>
    void BindMain()
    {
        foreach (var field in typeof(MainController).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var go = EngineLoop.Objects.FirstOrDefault(o => o.name == field.Name && o.transform is RectTransform);
            if (go == null) continue;
            if (field.FieldType == typeof(RectTransform)) field.SetValue(Main, go.transform);
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
            {
                field.SetValue(Main, go.GetComponents().FirstOrDefault(c => field.FieldType.IsInstanceOfType(c)));
            }
        }

        Main.ToolInfos = new List<MainController.ToolInfo>
        {
            Tool(MainController.Tool.HandTool, "hand", Main.HandButton),
            Tool(MainController.Tool.CopyTool, "copy", Main.CopyButton),
            Tool(MainController.Tool.CropTool, "cut", Main.CropButton),
            Tool(MainController.Tool.DeleteTool, "delete", Main.DeleteButton),
            Tool(MainController.Tool.TextTool, "text", Main.TextToolButton),
            Tool(MainController.Tool.MirrorTool, "mirror", Main.MirrorToolButton),
        };
        Main.UndoButtonSprites = new[] { "add", "copy", "delete", "flip", "cut", "stopcut" }
            .Select(n => new MainController.UndoButtonSprite { Name = n, Sprite = Art("undo-" + n) }).ToList();
        Main.FilterSprites = Enumerable.Range(0, 4).Select(i => Art("filter" + i)).ToList();
        Main.PlusButtonImage = Art("plus");
        Main.MinusButtonImage = Art("minus");
        Main.TestImage = Blank(256, 256, Color.white);
        Main.ImageLimit = 3;
    }

    static MainController.ToolInfo Tool(MainController.Tool tool, string text, CustomButton button)
    {
        return new MainController.ToolInfo
        {
            Tool = tool, ToolText = text, ToolButton = button,
            ToolInactiveSprite = Art(text + "-off"), ToolActiveSprite = Art(text + "-on"),
        };
    }
}
