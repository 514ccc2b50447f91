/*
 * Runs an image collage editor. It wires the UI buttons to tools and each frame turns touch or
 * mouse input into drag, pinch-scale and rotate, copy, delete, mirror and polygon-crop actions on
 * CollageImage objects. AllImages is the one ordered list of images, and its order sets the draw
 * order. Images come from the native picker or camera, the editor webcam, or rendered text, and
 * every one goes through CreateImage, which parents it under CollageParent and appends it to
 * AllImages. SetActiveTool tears down the previous tool and saves the collage to PlayerPrefs as
 * JSON, while SetUndoState keeps a single in-memory snapshot that UndoState restores. Sharing
 * waits one second, counted down in OnRenderImage, and then reads the canvas area from the screen,
 * adds the watermark if it is visible, saves the image and hands it to the platform share path.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Linq;

/// <summary>
/// Heeft alle basis functionaliteit voor de image collage app.
/// </summary>
public class MainController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other components can reach the controller; if several instances wake, the
    /// last one to do so is the one stored.
    /// </summary>
    public static MainController instance;
    /// <summary>
    /// Set to "cutting" once a crop target is chosen, and back to "default" on every real tool
    /// switch or by F6 in the editor.
    /// </summary>
    public string ColorPalette = "default";

    /// <summary>
    /// One inspector row that links a Tool to its button, label text and sprites. Lookups use
    /// FirstOrDefault on Tool, so only the first row for a tool is used, and a tool without a row
    /// gets no sprite or label change.
    /// </summary>
    [Serializable]
    public class ToolInfo
    {
        public string ToolText;
        public Tool Tool;
        public Sprite ToolInactiveSprite;
        public Sprite ToolActiveSprite;
        public CustomButton ToolButton;
    }

    /// <summary>
    /// A name-to-sprite pair for the undo button. SetUndoSprite matches Name against the strings
    /// "add", "copy", "delete", "flip", "stopcut" and "cut" that are passed in this file.
    /// </summary>
    [Serializable]
    public class UndoButtonSprite
    {
        public string Name;
        public Sprite Sprite;
    }

    /// <summary>
    /// None is the starting value, so the first SetActiveTool(HandTool) in Awake is not dropped as
    /// a repeat, and it also skips the save that happens when leaving a real tool.
    /// </summary>
    public enum Tool
    {
        HandTool, CopyTool, CropTool, PhotoTool, DeleteTool, TextTool, MirrorTool, None
    }

    [Header("Tool info")]
    public List<ToolInfo> ToolInfos;

    //hierin kun je alle referenties opzetten die je nodig hebt voor het verstandig aansturen van je applicatie
    [Header("UI binds")]
    public CustomButton TakePhotoButton;
    public CustomButton ShareButton;
    public CustomButton ClearButton;
    public Sidebar Sidebar;
    public CustomButton HamburgerButton;
    public CustomButton AboutAldetroButton;
    public Text ActiveToolText;
    public Text ImageLimitText;
    public Text ImageLimitTextInMenu;
    public CustomButton PlusButton;
    public CustomButton RestorePurchaseButton;
    public RectTransform PlusContextMenu;
    public RectTransform ImageLimitReachedMenu;
    public RectTransform ImageLimitGroup;
    public RectTransform AndroidShareContextMenu;
    public RectTransform BoughtPremiumMenu;

    public CustomButton BoughtPremiumButton;
    public CustomButton WatchAdButton;
    public CustomButton BuyAppButton;
    public CustomButton BuyPremiumSidebar;
    public CustomButton HandButton;
    public CustomButton CopyButton;
    public CustomButton DeleteButton;
    public CustomButton CropButton;
    public CustomButton GalleryButton;
    public CustomButton TextToolButton;
    public CustomButton MirrorToolButton;
    public CustomButton FilterToolButton;
    public CustomButton UndoButton;
    public RectTransform ScreenPart;
    public CustomButton AndroidShareButton;
    public Text PickImageText;

    public List<UndoButtonSprite> UndoButtonSprites;

    /// <summary>
    /// Overwritten in Awake: always false in the editor, and otherwise true only when PlayerPrefs
    /// "premium" is 1. While true, ImageLimitReached always returns false.
    /// </summary>
    public bool HasPremium;
    /// <summary>
    /// The number of distinct image UniqueIds allowed before adding is blocked. Each finished video
    /// ad raises it by one, remote settings replace it, and clearing the canvas resets it to
    /// originalImageLimit.
    /// </summary>
    public int ImageLimit = 3;

    /// <summary>
    /// The base limit, captured in Awake and replaced by the remote value. ResetCanvas copies it
    /// back into ImageLimit, which drops any extra images earned from ads.
    /// </summary>
    [HideInInspector]
    int originalImageLimit;
    /// <summary>
    /// Starts at None so the first SetActiveTool call is not treated as a repeat of the current
    /// tool.
    /// </summary>
    public Tool ActiveTool = Tool.None;
    public Image SelectionImage;

    [HeaderAttribute("Misc")]
    public List<Sprite> FilterSprites;

    /// <summary>
    /// The list order is the draw order: Update sets each sortingOrder to the list index, so the
    /// last element is drawn on top, and RaycastForImage picks the highest sortingOrder.
    /// </summary>
    [HideInInspector]
    public List<CollageImage> AllImages = new List<CollageImage>();

    /// <summary>
    /// Created only in the editor, and only when a webcam device exists. Otherwise it stays null,
    /// and the webcam branches do nothing.
    /// </summary>
    WebCamTexture webcamTexture;

    public Sprite PlusButtonImage;
    public Sprite MinusButtonImage;

    public Texture2D TestImage;
    /// <summary>
    /// The image the hand tool is dragging or pinching. It is cleared whenever the tool leaves
    /// HandTool.
    /// </summary>
    CollageImage handActiveImage;
    /// <summary>
    /// Replaced in Awake by a new empty object that parents every image. HandleCanvasOffset moves
    /// it so the images follow the on-screen canvas.
    /// </summary>
    public GameObject CollageParent;
    /// <summary>
    /// Set from the moment a crop target is picked until the crop tool is left. While it is set,
    /// Update hides the plus button, the share button and the hamburger button, and the filter
    /// button is ignored.
    /// </summary>
    CollageImage croppingImage;



    /// <summary>
    /// Added as a component on entering CropTool. It is destroyed when the tool is left, and
    /// recreated when undo discards the points drawn so far.
    /// </summary>
    PolygonBuilder polygonBuilder;

    /// <summary>
    /// Opened when TextTool becomes active; HandleTools copies its text into the text camera every
    /// frame.
    /// </summary>
    TouchScreenKeyboard touchScreenKeyboard;
    /// <summary>
    /// The input count from the previous frame. Comparing it with inputCount detects the first
    /// touch down (0 to n) and the drop from two fingers to one.
    /// </summary>
    int lastInputCount;

    /// <summary>
    /// The tool button that the selection marker follows each frame. When it is null, the marker is
    /// parked at (1000, 1000, 1000).
    /// </summary>
    Transform selectionImageTargetTransform;
    /// <summary>
    /// The tool label saved before a filter name covers it, so the timed callback can put it back.
    /// </summary>
    string originalText;


    /// <summary>
    /// Order matters here: the base limit is captured before any remote update, CollageParent must
    /// exist before LoadCollage creates images, and BindUI must run before HideAllContextMenus so
    /// the buttons are bound. Because ActiveTool is still None, the closing SetActiveTool does not
    /// save over the collage that was just loaded.
    /// </summary>
    void Awake()
    {
        instance = this;
        originalImageLimit = ImageLimit;

        CollageParent = new GameObject("CollageParent");

        if (Application.isEditor)
        {
            // Editor-only webcam preview, started on the first device found so the photo button
            // and PhotoTool have frames to copy.
            WebCamDevice[] devices = WebCamTexture.devices;
            if (devices.Length > 0)
            {
                webcamTexture = new WebCamTexture(devices[0].name);
                webcamTexture.Play();
            }

            HasPremium = false;

        }
        else
        {
            Application.targetFrameRate = 60;
            // On devices, premium comes from the stored PlayerPrefs flag.
            HasPremium = PlayerPrefs.GetInt("premium", 0) == 1;
        }



        // The camera and gallery results come back asynchronously through these handlers, which
        // create the image and record undo.
        NativeToolkit.OnImagePicked += NativeToolkit_OnImagePicked;
        NativeToolkit.OnCameraShotComplete += NativeToolkit_OnCameraShotComplete;
        RemoteSettings.Updated += RemoteSettingsUpdated;

        BindUI();
        HideAllContextMenus();
        LoadCollage();
        SetActiveTool(Tool.HandTool);

    }

    /// <summary>
    /// Keeps the limit at least as high as the images already on the canvas. Example: remote limit
    /// 3 with 5 unique images gives ImageLimit 5 (so adding is blocked), while remote 8 with 5
    /// images gives 8. The remote value becomes the base limit either way.
    /// </summary>
    void RemoteSettingsUpdated()
    {
        int remoteLimit = RemoteSettings.GetInt("ImageLimit", 3);
        originalImageLimit = remoteLimit;

        int uniqueCount = GetUniqueImageCount();
        if (remoteLimit < uniqueCount)
        {
            ImageLimit = uniqueCount;
            Debug.Log("Image limit taken from unique image count: " + ImageLimit);
        }
        else {
            ImageLimit = remoteLimit;
            Debug.Log("Image limit taken from remote settings: " + ImageLimit);
        }
    }

    /// <summary>
    /// Each call adds another handler to every button, so it is called once, from Awake.
    /// </summary>
    void BindUI()
    {

        HandButton.Clicked += () =>
        {
            SetActiveTool(Tool.HandTool);
            SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
        };

        CopyButton.Clicked += () =>
        {
            SetActiveTool(Tool.CopyTool);
            SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
        };

        // Undo state is recorded only on the editor-webcam path, before the image is created. On
        // mobile the result arrives later in NativeToolkit_OnCameraShotComplete, which records
        // undo itself.
        TakePhotoButton.Clicked += () =>
        {
            if (ImageLimitReached()) { return; }
            HideAllContextMenus();
            InputController.instance.ClearInputs();

            if (Application.isMobilePlatform)
            {
                NativeToolkit.TakeCameraShot();
            }
            else if (webcamTexture != null)
            {
                SetUndoState("add");
                CreateImageFromWebcam();
            }
        };

        // The picked image arrives later through NativeToolkit_OnImagePicked.
        GalleryButton.Clicked += () =>
        {
            if (ImageLimitReached()) { return; }
            HideAllContextMenus();
            InputController.instance.ClearInputs();
            NativeToolkit.PickImage();
        };

        // Clears everything, then closes the sidebar the clear button sits in.
        ClearButton.Clicked += () =>
        {
            ResetCanvas();
            Sidebar.ToggleOpen();
        };

        RestorePurchaseButton.Clicked += () =>
        {
            Sidebar.ToggleOpen();
            Purchaser.instance.RestorePurchases();
        };

        // Evaluated once at bind time. Premium hides both purchase entries; otherwise restore is
        // shown only on iPhone or in the editor.
        if (HasPremium)
        {
            RestorePurchaseButton.gameObject.SetActive(false);
            BuyPremiumSidebar.gameObject.SetActive(false);
        }
        else
        {
            RestorePurchaseButton.gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer || Application.isEditor);
        }

        DeleteButton.Clicked += () =>
        {
            SetActiveTool(Tool.DeleteTool);
            SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
        };

        CropButton.Clicked += () =>
        {
            // Repeated taps return early here so the tool sound is not played again while
            // cropping.
            if (ActiveTool == Tool.CropTool) return;
            SetActiveTool(Tool.CropTool);
            SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
        };

        MirrorToolButton.Clicked += () =>
        {
            SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
            SetActiveTool(Tool.MirrorTool);
        };

        // Ignored while the Android share menu is open or a purchase is pending. Switching to the
        // hand tool tears down any crop or text state and saves, and the loading animation runs
        // until ShareImageProtocol turns it off.
        ShareButton.Clicked += () =>
        {
            if (AndroidShareContextMenu.gameObject.activeInHierarchy) return;
            if (Purchaser.instance.IsBuyingPremium) return;
            HideAllContextMenus();
            ShareButton.GetComponent<LoadingAnimation>().enabled = true;
            SetActiveTool(Tool.HandTool);
            ShareImage();
        };

        AndroidShareButton.Clicked += () =>
        {
            HideAllContextMenus();
            // Shares the file path that the last ShareImageProtocol stored in lastFileName.
            NativeShare.Share(string.Empty, lastFileName, string.Empty, string.Empty, "image/png", true, string.Empty);
        };

        AboutAldetroButton.Clicked += () =>
        {
            Application.OpenURL("http://studio.example/");
        };


        TextToolButton.Clicked += () =>
        {
            if (ImageLimitReached()) { return; }
            HideAllContextMenus();
            SetActiveTool(Tool.TextTool);
        };

        // Cycles to the next filter and briefly shows its name in the tool label. The label is
        // remembered only when it is not already a filter label, so quick repeated taps keep the
        // real tool name.
        FilterToolButton.Clicked += () =>
        {
            if (croppingImage != null) return;
            HideAllContextMenus();
            FilterController.instance.GoToNextFilter();

            SetFilterToolSprite();
            if (!ActiveToolText.text.Contains("filter"))
            {
                originalText = ActiveToolText.text;
            }
            int filterIndex = FilterController.instance.FilterMaterialIndex;
            string newText;
            if (filterIndex == 0)
            {
                newText = "no filter";
            }
            else
            {
                newText = "filter " + filterIndex;
            }
            ActiveToolText.text = newText;

            // Restores the label after 0.69 s, but only if no later tap changed it. Example:
            // "move", then tap to "filter 1", then tap again to "filter 2". The first callback
            // sees "filter 2" and leaves it; the second callback restores "move".
            StartCoroutine(UnityHelper.CallbackAfter(() =>
            {
                if (ActiveToolText.text == newText)
                {
                    ActiveToolText.text = originalText;
                }
            }, 0.69f));

            SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
        };

        PlusButton.Clicked += () =>
        {
            // Either the add menu or the limit-reached menu counts as open, so one tap on the plus
            // button closes whichever one is showing.
            bool wasOpen = PlusContextMenu.gameObject.activeInHierarchy || ImageLimitReachedMenu.gameObject.activeInHierarchy;
            HideAllContextMenus();
            SetPlusWobbleEnabled(false);
            SoundManager.inst.PlaySound(wasOpen ? SoundManager.inst.CloseContext : SoundManager.inst.OpenContext);
            ShowPlusContextMenu(!wasOpen);

        };

        UndoButton.Clicked += () =>
        {
            HideAllContextMenus();
            UndoState();
        };

        // Only a Finished result adds one image to the limit; a skipped or failed ad still clears
        // input and returns to the hand tool.
        WatchAdButton.Clicked += () =>
        {
            HideAllContextMenus();
            AdManager.instance.ShowVideoAd(result =>
            {
                if (result == ShowResult.Finished)
                {
                    ImageLimit += 1;
                }
                InputController.instance.ClearInputs();
                SetActiveTool(Tool.HandTool);
            });
        };

        BuyAppButton.Clicked += () =>
        {
            Purchaser.instance.BuyPremium();
        };

        BuyPremiumSidebar.Clicked += () =>
        {
            Sidebar.ToggleOpen();
            Purchaser.instance.BuyPremium();
        };

        HamburgerButton.Clicked += () =>
        {
            // The sidebar cannot open while a share capture is pending.
            if (shareImage) return;
            Sidebar.ToggleOpen();
        };

        BoughtPremiumButton.Clicked += () =>
        {
            HideAllContextMenus();
        };

    }

    /// <summary>
    /// The Wobble component is optional on the plus button; without it, nothing happens.
    /// </summary>
    private void SetPlusWobbleEnabled(bool enabled)
    {
        Wobble w = PlusButton.GetComponent<Wobble>();
        if (w != null)
        {
            w.WobbleEnabled = enabled;
        }
    }


    void SetFilterToolSprite()
    {
        int filterIndex = FilterController.instance.FilterMaterialIndex;
        // The modulo lets the filter index exceed the sprite count. Example: index 5 with 4
        // sprites uses sprite 1.
        FilterToolButton.GetComponent<Image>().sprite = FilterSprites[filterIndex % FilterSprites.Count];
    }

    /// <summary>
    /// Images shrink out instead of vanishing, and the undo snapshot is dropped so a clear cannot
    /// be undone. Temporary textures and the saved JSON are deleted, and the limit returns to its
    /// base value.
    /// </summary>
    void ResetCanvas()
    {
        DestroyAllImages(false);
        FilterController.instance.SetFilterIndex(0);
        SetFilterToolSprite();
        undoInfo = null;
        HideAllContextMenus();
        TextureHelper.ClearTexturesFromPath("tmp");
        PlayerPrefs.DeleteKey("collage");
        PlayerPrefs.Save();
        AnalyticsManager.instance.ImageClearedEvent();
        SetActiveTool(Tool.HandTool);
        ImageLimit = originalImageLimit;
    }

    void NativeToolkit_OnImagePicked(Texture2D tex, string filePath)
    {
        // "Cancelled" arrives in place of a path when the user backs out of the picker.
        if (filePath == "Cancelled") return;
        SetUndoState("add");
        var image = CreateImage(tex);
        image.SetScaleToZero();
        // The path plus the current ticks makes every pick a new unique id, so picking the same
        // file twice counts twice against the limit.
        image.UniqueId = filePath + System.DateTime.Now.Ticks.ToString();
        SetActiveTool(Tool.HandTool);
        InputController.instance.ClearInputs();

    }

    void NativeToolkit_OnCameraShotComplete(Texture2D tex, string filePath)
    {
        if (filePath == "Cancelled") return;
        SetUndoState("add");
        var image = CreateImage(tex);
        image.SetScaleToZero();
        image.UniqueId = filePath + System.DateTime.Now.Ticks.ToString();
        SetActiveTool(Tool.HandTool);
        InputController.instance.ClearInputs();


        // Counts camera shots only; the gallery handler does not change this counter.
        UniqueImagesLoaded += 1;
    }


    [HideInInspector]
    public int UniqueImagesLoaded = 0;

    /// <summary>
    /// Drag and pinch baselines. Each one is captured when a gesture starts and compared against
    /// later frames, so that movement does not build up frame-to-frame rounding errors.
    /// </summary>
    Vector2 startInputPosition;
    Vector3 startImagePosition;
    Vector3 startImageScale;
    Vector2 startDifference;
    Vector3 startRot;
    int inputCount;
    /// <summary>
    /// Accumulates frame time until HandleCanvasOffset starts tracking, and is never reset after
    /// that.
    /// </summary>
    float canvasOffsetTimer;


    /// <summary>
    /// Per-frame order: read the input count, run tools (not while the sidebar is open), update
    /// button visibility, handle editor keys and the rate prompt, update the hint and highlights,
    /// assign draw order, place the selection marker and the canvas offset. lastInputCount is
    /// stored last so next frame's HandleTools compares against this frame.
    /// </summary>
    void Update()
    {

        inputCount = InputController.instance.GetInputCount();

        if (!Sidebar.IsOpen)
        {
            HandleTools();
        }
        UndoButton.Image.enabled = undoInfo != null;
        PlusButton.gameObject.SetActive(croppingImage == null);


        // A pending purchase forces the share button to show its loading state. With no images,
        // share is hidden unless a capture is already pending.
        if (Purchaser.instance.IsBuyingPremium)
        {
            ShareButton.gameObject.SetActive(true);
            ShareButton.GetComponent<LoadingAnimation>().enabled = true;
        }
        else if (AllImages.Count == 0)
        {
            if (!shareImage) ShareButton.gameObject.SetActive(false);
        }
        else
        {
            if (!shareImage) ShareButton.gameObject.SetActive(croppingImage == null);
            HamburgerButton.gameObject.SetActive(croppingImage == null);
        }

        // Desktop and editor shortcuts: F1 adds the test image, F2 adds the rendered text, F3
        // saves, F4 loads, F5 undoes and F6 resets the palette string.
        if (!Application.isMobilePlatform)
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                CollageImage img = CreateImage(TestImage);
                img.SetScaleToZero();
            }
            else if (Input.GetKeyDown(KeyCode.F2))
            {
                Texture2D tex = TextToolCamera.instance.GetTextTexture();
                if (tex != null)
                {
                    CollageImage img = CreateImage(tex, TextToolCamera.instance.CanvasText.canvas.referencePixelsPerUnit);
                    img.TurnPolygonColliderIntoBoxCollider();
                    TextToolCamera.instance.SetText(string.Empty);
                }
            }
            else if (Input.GetKeyDown(KeyCode.F3))
            {
                SaveCollage();
            }
            else if (Input.GetKeyDown(KeyCode.F4))
            {
                LoadCollage();
            }
            else if (Input.GetKeyDown(KeyCode.F5))
            {
                UndoState();
            }
            else if (Input.GetKeyDown(KeyCode.F6))
            {
                ColorPalette = "default";
            }
        }

        // Set by ShareImageProtocol after an export. The prompt is shown at most once per install,
        // because "ratedMe" is set to 1 right after it is shown.
        if (showRateMe)
        {
            showRateMe = false;
            PlayerPrefs.Save();
            if (PlayerPrefs.GetInt("ratedMe", 0) == 0)
            {
                Debug.Log("Attempting to show rate me..");
                NativeToolkit.RateApp("Rate lorlaro-edit", "Hi! Please take a moment to rate lorlaro-edit in the Google Play Store if you enjoy using it", "Rate now", "Later", "No, thanks", "YOUR_APP_STORE_ID", (s) => { });
                PlayerPrefs.SetInt("ratedMe", 1);
                PlayerPrefs.Save();
            }
            else
            {
                Debug.Log("Not showing rate me because it was shown before");
            }
        }

        bool showPickImageText = true;
        // The pick-image hint is for tools that wait for a tap on an image, such as copy, delete,
        // mirror, photo and crop before a target is chosen. It is hidden for hand, text, none, an
        // empty canvas, an active crop or while a filter name is shown.
        if (ActiveTool == Tool.HandTool || ActiveTool == Tool.TextTool || (ActiveTool == Tool.CropTool && croppingImage != null))
        {
            showPickImageText = false;
        }

        if (ActiveTool == Tool.None)
        {
            showPickImageText = false;
        }

        if (AllImages.Count == 0)
        {
            showPickImageText = false;
        }

        //Highlight images (turn off all highlights when we're cropping)
        foreach (var image in AllImages)
        {
            // During a crop only the target is marked Selected and all others are hidden;
            // otherwise every image mirrors the hint state.
            if (croppingImage == image)
            {
                image.Highlight = CollageImage.HighlightState.Selected;
            }
            else if (croppingImage == null)
            {
                image.Highlight = showPickImageText ? CollageImage.HighlightState.Noticeable : CollageImage.HighlightState.Hidden;
            }
            else
            {
                image.Highlight = CollageImage.HighlightState.Hidden;
            }
        }

        if (croppingImage != null)
        {
            showPickImageText = false;
        }

        if (ActiveToolText.text.Contains("filter"))
        {
            showPickImageText = false;
        }

        PickImageText.gameObject.SetActive(showPickImageText);
        // While cropping, the watermark stops catching raycasts so touches over it reach the image
        // being cut.
        Watermark.instance.WatermarkImage.raycastTarget = croppingImage == null;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        //Begin naar boven naar onder
        for (int i = 0; i < AllImages.Count; i++)
        {
            // The list index becomes the sortingOrder, so reordering AllImages is all it takes to
            // restack the images.
            AllImages[i].SpriteRenderer.sortingOrder = i;
        }

        if (selectionImageTargetTransform == null)
        {
            // With no target the marker is moved far outside the view rather than disabled.
            SelectionImage.transform.position = new Vector3(1000, 1000, 1000);
        }
        else
        {
            SelectionImage.transform.position = selectionImageTargetTransform.position;
        }

        HandleCanvasOffset();

        lastInputCount = inputCount;
    }

    /// <summary>
    /// Only the first input's position is used for every single-touch tool. Any touch down after a
    /// frame with no input closes all context menus.
    /// </summary>
    void HandleTools()
    {
        bool firstInput = false;
        Vector2 position = Vector2.zero;
        Vector2 deltaPosition = Vector2.zero;
        if (inputCount > 0)
        {
            firstInput = InputController.instance.GetInputBegan(0);
            position = InputController.instance.GetPosition(0);
            deltaPosition = InputController.instance.GetDeltaPosition(0);
            if (lastInputCount == 0)
            {
                HideAllContextMenus();
            }
        }

        if (ActiveTool == Tool.HandTool)
        {
            if (inputCount == 1)
            {
                // When a pinch drops to one finger, the drag is re-anchored to the remaining
                // finger so the image does not jump to the old offset.
                if (lastInputCount == 2 && handActiveImage != null)
                {
                    startInputPosition = position;
                    startImagePosition = handActiveImage.transform.position;
                }
                if (firstInput)
                {
                    handActiveImage = RaycastForImage(position);
                    if (handActiveImage != null)
                    {
                        // Two taps on the same image within 0.2 s move it to the top, or to the
                        // bottom if it is already on top.
                        bool doubleTapped = (Time.time - handActiveImage.LastTappedTime <= 0.2f);
                        if (doubleTapped)
                        {
                            ChangeLayerOrder(handActiveImage);
                        }
                        handActiveImage.LastTappedTime = Time.time;

                        startInputPosition = position;
                        startImagePosition = handActiveImage.transform.position;
                    }
                }
                else if (handActiveImage != null)
                {
                    // The offset is measured in world units from where the drag began. Example: a
                    // finger that has moved 1.5 world units right moves the image to
                    // startImagePosition plus (1.5, 0, 0).
                    var delta = Camera.main.ScreenToWorldPoint(position) - Camera.main.ScreenToWorldPoint(startInputPosition);
                    delta.z = 0;
                    handActiveImage.transform.position = startImagePosition + delta;
                    if (Application.isEditor)
                    {
                        // In the editor the mouse wheel stands in for the rotate gesture, at 5
                        // degrees per scroll step.
                        handActiveImage.transform.Rotate(Vector3.back, Input.mouseScrollDelta.y * 5f);
                    }
                }
            }
            else if (Input.touchCount == 2)
            {
                // Reads Unity touches directly, so pinching only works with real touch input, not
                // through InputController.
                var touch = Input.touches;

                Touch? t = null;

                if (handActiveImage == null)
                {
                    handActiveImage = RaycastForImage(position);
                    if (handActiveImage != null)
                    {
                        startInputPosition = position;
                        startImagePosition = handActiveImage.transform.position;
                    }
                }

                // A finger that began this frame resets the pinch baseline. Without it, the scale
                // and angle would be measured from an older finger pair.
                if (touch[0].phase == TouchPhase.Began)
                {
                    t = touch[0];
                }
                else if (touch[1].phase == TouchPhase.Began)
                {
                    t = touch[1];
                }

                if (handActiveImage != null)
                {


                    if (t != null)
                    {
                        startImageScale = handActiveImage.transform.localScale;
                        startRot = handActiveImage.transform.localEulerAngles;
                        startDifference = touch[0].position - touch[1].position;
                    }

                    if (touch[0].phase == TouchPhase.Moved || touch[1].phase == TouchPhase.Moved)
                    {
                        Vector3 currentDifference = touch[0].position - touch[1].position;

                        // DeltaAngle wraps the difference into the range -180 to 180. Example: a
                        // start angle of 350 and a current angle of 10 gives +20 degrees, not
                        // -340.
                        float startAngle = MathHelper.Angle(Vector3.zero, startDifference);
                        float angle = MathHelper.Angle(Vector3.zero, currentDifference);

                        handActiveImage.transform.localEulerAngles = startRot + new Vector3(0, 0, Mathf.DeltaAngle(startAngle, angle));

                        // Scale follows the finger distance ratio. Example: fingers 100 px apart
                        // at the start and 150 px now gives 1.5 times the starting scale before
                        // clamping.
                        float factor = currentDifference.magnitude / startDifference.magnitude;
                        Vector3 newScale = startImageScale * factor;

                        //Een image kan gespiegeld zijn en dus een negatief scale hebben. We moeten in kunnen blijven
                        //schalen in de negatieve richting voor dergelijke images
                        float flipFactor = Mathf.Sign(handActiveImage.TargetScale.x);

                        // x stays within 0.2 to 3.8 in size, keeping its sign for mirrored images;
                        // y is always kept within 0.2 to 3.8.
                        float minScale = 0.2f;
                        float maxScale = 3.8f;

                        if (flipFactor == 1)
                        {
                            newScale.x = Mathf.Clamp(newScale.x, minScale, maxScale);
                        }
                        else
                        {
                            newScale.x = Mathf.Clamp(newScale.x, -maxScale, -minScale);
                        }
                        newScale.y = Mathf.Clamp(newScale.y, minScale, maxScale);


                        // Both are written so the stored target scale matches the scale just
                        // applied.
                        handActiveImage.TargetScale = handActiveImage.transform.localScale = newScale;
                    }

                }


            }
        }
        else if (ActiveTool == Tool.CopyTool)
        {
            // The copy is made after the undo snapshot so undo removes it; it starts from zero
            // scale.
            if (firstInput)
            {
                CollageImage img = RaycastForImage(position);
                if (img != null)
                {
                    SetUndoState("copy");
                    CollageImage copiedImage = CopyImage(img);
                    copiedImage.SetScaleToZero();
                    //Kan evt. uit met commentaar
                    SetActiveTool(Tool.HandTool);
                    SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
                }
            }
        }
        else if (ActiveTool == Tool.DeleteTool)
        {
            if (firstInput)
            {
                CollageImage img = RaycastForImage(position);
                if (img != null)
                {
                    SetUndoState("delete");
                    // Not immediate, so the image shrinks away; it has already left AllImages, so
                    // it stops counting toward the limit and draw order.
                    DestroyImage(img, false);
                    //Kan evt. uit met commentaar
                    SetActiveTool(Tool.HandTool);
                    SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
                }
            }
        }
        else if (ActiveTool == Tool.PhotoTool)
        {
            if (firstInput && webcamTexture != null)
            {
                SetUndoState("add");
                CreateImageFromWebcam();
                SetActiveTool(Tool.HandTool);
            }
        }
        else if (ActiveTool == Tool.MirrorTool)
        {
            if (firstInput)
            {
                CollageImage img = RaycastForImage(position);
                if (img != null)
                {
                    SetUndoState("flip");
                    var scale = img.transform.localScale;
                    scale.x = -scale.x;
                    img.TargetScale = scale;
                    SoundManager.inst.PlaySound(SoundManager.inst.ToolSound);
                    SetActiveTool(Tool.HandTool);
                }
            }
        }
        else if (ActiveTool == Tool.CropTool)
        {
            var wp = Camera.main.ScreenToWorldPoint(position);
            // The world point is pushed to z = -5 before it becomes a polygon point.
            wp.z = -5;
            if (croppingImage == null)
            {
                if (firstInput)
                {
                    var img = RaycastForImage(position);
                    if (img != null)
                    {
                        // The "stopcut" snapshot is taken before any point exists, so undo can
                        // return the untouched image.
                        SetUndoState("stopcut");
                        ActiveToolText.text = "cut!";
                        ColorPalette = "cutting";
                        croppingImage = img;
                    }
                }
            }
            else
            {
                // A point is added on a single finger's touch down, or on every frame of a
                // single-finger drag once the outline has started.
                if ((inputCount == 1 && lastInputCount == 0) || (inputCount == 1 && polygonBuilder.Points.Count > 0))
                {
                    var points = polygonBuilder.Points;
                    //Alleen punt toevoegen als we echt een andere locatie hebben dan het laatste punt
                    if (points.Count == 0 || Vector3.Distance(wp, points[points.Count - 1]) > 0.2f)
                    {
                        bool intersects = polygonBuilder.CausesIntersection(wp);
                        if (intersects)
                        {
                            Debug.Log("Didn't add point because it would cause an intersection in the polygon");
                        }
                        if (!intersects)
                        {

                            if (points.Count == 0)
                            {
                                // From the first point on, undo discards the outline instead of
                                // restoring the snapshot, and the icon shows that.
                                SetUndoSprite("cut");
                            }

                            polygonBuilder.AddPoint(wp);

                        }

                        //Als we teruggaan naar het originele beginpunt toe dan maken we de selectie af
                        if (points.Count >= 3 && Vector3.Distance(wp, points[0]) < 0.3f)
                        {
                            if (ActiveToolText.text != "...")
                            {
                                ActiveToolText.text = "...";
                                if (points.Count > 3)
                                {
                                    points[points.Count - 1] = points[0];
                                }
                                StartCoroutine(CropRoutine());
                            }
                        }
                    }

                }
            }
        }
        else if (ActiveTool == Tool.TextTool)
        {
            // Every frame the keyboard text is mirrored into the text camera. On done, the
            // rendered text becomes a box-collider image; a null texture or a cancel just returns
            // to the hand tool.
            if (touchScreenKeyboard != null)
            {

                TextToolCamera.instance.SetText(touchScreenKeyboard.text);
                if (touchScreenKeyboard.done)
                {
                    Texture2D tex = TextToolCamera.instance.GetTextTexture();
                    if (tex != null)
                    {
                        SetUndoState("add");
                        CollageImage img = CreateImage(tex, TextToolCamera.instance.CanvasText.canvas.referencePixelsPerUnit);
                        img.UniqueId = System.DateTime.Now.Ticks.ToString();
                        img.TurnPolygonColliderIntoBoxCollider();
                        TextToolCamera.instance.SetText(string.Empty);
                        SetActiveTool(Tool.HandTool);
                    }
                    else
                    {
                        SetActiveTool(Tool.HandTool);
                    }
                }
                else if (touchScreenKeyboard.wasCanceled)
                {
                    TextToolCamera.instance.SetText(string.Empty);
                    SetActiveTool(Tool.HandTool);
                }
            }
        }
    }

    void HandleCanvasOffset()
    {
        // Does nothing until 0.1 s of frame time has passed. The first run after that records the
        // canvas center as the reference point.
        if (canvasOffsetTimer < 0.1f)
        {
            canvasOffsetTimer += Time.deltaTime;
            return;
        }

        if (!originalCanvasCenterWorldSpace.HasValue)
        {
            originalCanvasCenterWorldSpace = GetCanvasCenterWorldSpace();
        }

        // The parent is placed at the canvas center's drift. Example: a reference of (0,0,0) with
        // the center now at (0,1,0) puts CollageParent at (0,1,0), so the images follow the
        // canvas.
        CollageParent.transform.position = -GetCanvasCenterOffsetWp();

    }


    /// <summary>
    /// Crop pieces copy the original's UniqueId, so a cut image still counts once against the
    /// limit. Images without an id are warned about, and each distinct id value, missing ones
    /// included, counts one entry.
    /// </summary>
    public int GetUniqueImageCount()
    {
        HashSet<string> unique = new HashSet<string>();
        foreach (var img in AllImages)
        {
            if (string.IsNullOrEmpty(img.UniqueId))
            {
                Debug.LogWarning("No unique id for img set");
            }
            if (!unique.Contains(img.UniqueId))
            {
                unique.Add(img.UniqueId);
            }
        }

        return unique.Count;
    }

    public void HideAllContextMenus()
    {
        PlusContextMenu.gameObject.SetActive(false);
        Watermark.instance.WatermarkContextMenu.gameObject.SetActive(false);
        ImageLimitReachedMenu.gameObject.SetActive(false);
        AndroidShareContextMenu.gameObject.SetActive(false);
        BoughtPremiumMenu.gameObject.SetActive(false);
        // Runs after the plus menu was deactivated, so this always sets the plus sprite.
        PlusButton.Image.sprite = PlusContextMenu.gameObject.activeInHierarchy ? MinusButtonImage : PlusButtonImage;
    }

    /// <summary>
    /// Example: limit 3 with 3 distinct ids returns true and blocks adding; premium returns false
    /// whatever the count.
    /// </summary>
    public bool ImageLimitReached()
    {
        if (HasPremium)
        {
            return false;
        }
        else
        {
            int uniqueCount = GetUniqueImageCount();
            return uniqueCount >= ImageLimit;
        }
    }

    public void ShowPlusContextMenu(bool show)
    {

        PlusButton.Image.sprite = show ? MinusButtonImage : PlusButtonImage;
        int uniqueCount = GetUniqueImageCount();


        // Shows usage as "used/limit", for example "2/3"; the limit-reached menu reuses this text.
        ImageLimitText.text = uniqueCount.ToString() + "/" + ImageLimit;

        if (HasPremium)
        {
            PlusContextMenu.gameObject.SetActive(show);
            ImageLimitGroup.gameObject.SetActive(false);
        }
        else
        {

            // With show false, nothing is deactivated on this path, so closing relies on the
            // caller having run HideAllContextMenus first, as the plus button does.
            bool imageLimitReached = ImageLimitReached();

            if (show)
            {
                if (imageLimitReached)
                {
                    ImageLimitReachedMenu.gameObject.SetActive(true);
                    ImageLimitTextInMenu.text = "you used " + ImageLimitText.text + " images";
                }
                else
                {
                    PlusContextMenu.gameObject.SetActive(true);
                }
            }
        }

    }




    /// <summary>
    /// The 0.1 s wait lets the "..." label show before the crop runs. Returning to the hand tool
    /// afterwards destroys the builder and clears croppingImage.
    /// </summary>
    IEnumerator CropRoutine()
    {
        yield return new WaitForSeconds(0.1f);

        var poly = polygonBuilder.CreatePolygon();
        CropImage(croppingImage, poly);
        SetActiveTool(Tool.HandTool);
    }

    /// <summary>
    /// A single level of undo: each new SetUndoState replaces it, and UndoState consumes it.
    /// </summary>
    FullCollageInfo undoInfo;

    void UndoState()
    {
        // A crop outline in progress takes priority: its points are thrown away and a fresh
        // builder is added while the crop tool stays active.
        if (polygonBuilder != null && polygonBuilder.Points.Count > 0)
        {
            polygonBuilder.DestroyOutline();
            Destroy(polygonBuilder);
            UndoButton.RotWobble(0.5f);
            polygonBuilder = gameObject.AddComponent<PolygonBuilder>();
            SetUndoSprite("stopcut");
        }
        else if (undoInfo != null)
        {
            // Otherwise the whole canvas is rebuilt from the snapshot and the snapshot is
            // consumed, so a second undo does nothing.
            DestroyAllImages();
            LoadFullCollageInfo(undoInfo);
            undoInfo = null;
            SetActiveTool(Tool.HandTool);
        }
    }

    CollageImage CopyImage(CollageImage originalImg)
    {
        GameObject newObj = Instantiate(originalImg.gameObject);
        newObj.transform.SetParent(CollageParent.transform);
        newObj.name = "CollageImage";
        CollageImage newImg = newObj.GetComponent<CollageImage>();

        //Image op dezelfde positie in de lijst plaatsen
        int insertIndex = AllImages.IndexOf(originalImg);
        // Inserted right after the original so the copy draws just above it, not on top of the
        // whole stack.
        AllImages.Insert(insertIndex + 1, newImg);

        // A 0.2 unit right-and-down shift keeps the copy from hiding exactly under or over its
        // source.
        newImg.transform.Translate(new Vector3(0.2f, -0.2f, 0f), Space.World);


        return newImg;
    }

    void DestroyImage(CollageImage img, bool immediate = true)
    {
        // Removed from the list first so the image stops counting and sorting even while it is
        // still shrinking.
        AllImages.RemoveAt(AllImages.IndexOf(img));

        if (immediate)
        {
            Destroy(img.gameObject);
        }
        else
        {
            // The deferred path only flags the image and sets a zero target scale; the object
            // itself is not destroyed here.
            img.DestroyImage = true;
            img.TargetScale = Vector3.zero;
        }
    }

    /// <summary>
    /// The cut shape turns one image into the pieces produced by the splitter. The pieces take the
    /// original's place in the stack, spread slightly apart and tilted at random, and the original
    /// is then destroyed.
    /// </summary>
    void CropImage(CollageImage originalImg, LorlaroPolygon polygon)
    {
        var splitter = new PolygonSpriteSplitter(originalImg.SpriteRenderer, polygon);
        var splitImages = splitter.ProcessImage(false);

        int insertIndex = AllImages.IndexOf(originalImg);

        for (int i = 0; i < splitImages.Count; i++)
        {
            var split = splitImages[i];
            CollageImage img = CreateImage(split.ResultTexture, originalImg.SpriteRenderer.sprite.pixelsPerUnit);
            // Each piece is offset by a further 0.03 units right and down per index so overlapping
            // pieces stay visible, and it gets a random tilt of up to 5 degrees.
            img.transform.position = originalImg.transform.position + split.WorldOffset + new Vector3(0.03f, -0.03f, 0f) * i;
            img.transform.localEulerAngles = originalImg.transform.localEulerAngles + new Vector3(0f, 0f, UnityEngine.Random.Range(-5f, 5f));
            img.TargetScale = img.transform.localScale = originalImg.transform.localScale;
            img.SpriteRenderer.flipX = originalImg.SpriteRenderer.flipX;

            img.UniqueId = originalImg.UniqueId;



            if (originalImg.Collider is BoxCollider2D)
            {
                img.TurnPolygonColliderIntoBoxCollider();
            }

            // CreateImage appended the piece at the end; it is moved next to the original.
            // Example: [A, X, B] cut into P0 and P1 becomes [A, X, P1, P0, B], then [A, P1, P0, B]
            // after X is removed.
            AllImages.RemoveAt(AllImages.IndexOf(img));
            AllImages.Insert(insertIndex + 1, img);

        }

        DestroyImage(originalImg);
    }

    /// <summary>
    /// The result buffer is sized to the image count, so at most that many colliders are reported.
    /// Empty slots stay null and are skipped.
    /// </summary>
    List<CollageImage> GetOverlappingImages(CollageImage targetImage)
    {
        List<CollageImage> overlappingCollageImages = new List<CollageImage>();
        Collider2D[] cols = new Collider2D[AllImages.Count];
        targetImage.Collider.OverlapCollider(new ContactFilter2D(), cols);

        foreach (Collider2D col in cols)
        {
            if (col == null)
            {
                continue;
            }

            //Zoeken naar een CollageImage op de plek waar de collider in zit
            CollageImage overlapImage = col.GetComponent<CollageImage>();
            if (overlapImage != null)
            {
                overlappingCollageImages.Add(overlapImage);
            }
        }

        return overlappingCollageImages;
    }

    /// <summary>
    /// Example with three images: the top one at index 2 leaves a list of two, the index equals the
    /// count, so it goes to the bottom; any other image is moved to the top.
    /// </summary>
    void ChangeLayerOrder(CollageImage targetImage)
    {
        //Naar boven, of naar onder als de image al bovenaan lag
        int index = AllImages.IndexOf(targetImage);
        AllImages.RemoveAt(index);

        if (index == AllImages.Count)
        {
            AllImages.Insert(0, targetImage);
        }
        else
        {
            AllImages.Add(targetImage);
        }
    }

    /// <summary>
    /// Collects every 2D collider hit along the screen ray within 1000 units. The image with the
    /// highest sortingOrder, the one drawn on top, wins, and the result is null when nothing is
    /// hit.
    /// </summary>
    CollageImage RaycastForImage(Vector2 screenPixelPoint)
    {
        var ray = Camera.main.ScreenPointToRay(screenPixelPoint);
        var all = Physics2D.GetRayIntersectionAll(ray, 1000);
        List<CollageImage> images = all.Where(x => x.collider.GetComponent<CollageImage>() != null)
            .Select(x => x.collider.GetComponent<CollageImage>()).ToList();
        if (images.Count == 0) return null;

        return images.OrderByDescending(x => x.SpriteRenderer.sortingOrder).First();

    }

    /// <summary>
    /// Selecting the current tool again does nothing. Otherwise it tears down the old tool's state,
    /// resets the button sprites, hides menus and saves (unless leaving None), then sets up the new
    /// tool.
    /// </summary>
    public void SetActiveTool(Tool newTool)
    {
        if (newTool == ActiveTool) return;
        ColorPalette = "default";

        //tear down het vorige tool
        switch (ActiveTool)
        {
            case Tool.PhotoTool:

                break;
            case Tool.CropTool:
                if (polygonBuilder != null)
                {
                    polygonBuilder.DestroyOutline();
                    Destroy(polygonBuilder);
                }


                croppingImage = null;
                break;

            case Tool.HandTool:
                handActiveImage = null;
                break;

            case Tool.TextTool:
                TextToolCamera.instance.SetText(string.Empty);
                touchScreenKeyboard = null;
                break;
        }

        SetInactiveSpriteForTool(ActiveTool);
        HideAllContextMenus();

        if (ActiveTool != Tool.None)
        {
            SaveCollage();
        }

        //nieuwe tool activeren
        ActiveTool = newTool;
        SetActiveSpriteForTool(newTool);
        switch (ActiveTool)
        {
            case Tool.PhotoTool:
                break;

            case Tool.TextTool:
                // The native input field is hidden; the typed text is shown only through the text
                // camera.
                TouchScreenKeyboard.hideInput = true;
                touchScreenKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.ASCIICapable, false, false, false, false, string.Empty);
                break;

            case Tool.CropTool:
                polygonBuilder = gameObject.AddComponent<PolygonBuilder>();
                break;

        }

    }

    /// <summary>
    /// Moves the selection marker and the label to the tool's button; tools without a row and
    /// button leave both unchanged.
    /// </summary>
    void SetActiveSpriteForTool(Tool tool)
    {
        var toolInfo = ToolInfos.FirstOrDefault(x => x.Tool == tool);
        if (toolInfo != null && toolInfo.ToolButton != null)
        {
            Image im = toolInfo.ToolButton.GetComponent<Image>();
            if (im != null)
            {
                im.sprite = toolInfo.ToolActiveSprite;
            }

            selectionImageTargetTransform = toolInfo.ToolButton.transform as RectTransform;
            SelectionImage.rectTransform.position = selectionImageTargetTransform.position;
            SelectionImage.enabled = true;
            ActiveToolText.text = toolInfo.ToolText;
        }
    }

    /// <summary>
    /// Rows without an inactive sprite keep whatever sprite the button has.
    /// </summary>
    void SetInactiveSpriteForTool(Tool tool)
    {
        var toolInfo = ToolInfos.FirstOrDefault(x => x.Tool == tool);
        if (toolInfo != null && toolInfo.ToolButton != null && toolInfo.ToolInactiveSprite != null)
        {
            Image im = toolInfo.ToolButton.GetComponent<Image>();
            if (im != null)
            {
                im.sprite = toolInfo.ToolInactiveSprite;
            }
        }
    }

    public CollageImage CreateImageFromWebcam()
    {
        var tex = CreateWebcamImage();
        var img = CreateImage(tex);
        // The id comes from the current ticks, so each snapshot counts as a new unique image.
        img.UniqueId = System.DateTime.Now.Ticks.ToString();
        return img;
    }

    CollageImage CreateImage(Texture2D tex, float ppu = -1f)
    {
        GameObject imgObj = new GameObject();
        imgObj.transform.name = "CollageImage";
        imgObj.transform.SetParent(CollageParent.transform);
        // New images start at the canvas center in world space; textures larger than 1024 are
        // scaled down first.
        imgObj.transform.position = GetCanvasCenterWorldSpace();
        TextureScale.ScaleTextureToMaxSize(tex, 1024);
        CollageImage img = imgObj.AddComponent<CollageImage>();
        img.SetImage(tex, ppu);
        AllImages.Add(img);
        return img;
    }

    void DestroyAllImages(bool immediate = true)
    {
        // Walks backwards because DestroyImage removes each entry from the list as it goes.
        for (int i = AllImages.Count - 1; i >= 0; i--)
        {
            DestroyImage(AllImages[i], immediate);
        }
        AllImages.Clear();
    }

    Texture2D CreateWebcamImage()
    {
        if (webcamTexture == null)
        {
            return null;
        }
        // Copies the current webcam frame into a standalone RGBA32 texture that is independent of
        // the live feed.
        Texture2D tex = new Texture2D(webcamTexture.width, webcamTexture.height, TextureFormat.RGBA32, false);

        tex.SetPixels32(webcamTexture.GetPixels32());
        tex.Apply();

        return tex;
    }

    /// <summary>
    /// Set by ShareImage and cleared when the countdown in OnRenderImage reaches zero; while set,
    /// the share button stays visible and the hamburger button is ignored.
    /// </summary>
    bool shareImage;
    float shareImageTime;

    /// <summary>
    /// A second call while a capture is pending is ignored, which keeps the countdown from
    /// restarting.
    /// </summary>
    void ShareImage()
    {
        if (!shareImage)
        {
            shareImage = true;
            shareImageTime = 1f;
        }
    }

    bool showRateMe = false;
    string lastFileName;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (shareImage)
        {
            // The countdown runs in the render callback, and the frame is always passed through
            // unchanged.
            shareImageTime -= Time.deltaTime;
            if (shareImageTime <= 0)
            {
                shareImage = false;
                ShareImageProtocol();
            }
        }

        Graphics.Blit(source, destination);
    }

    void ShareImageProtocol()
    {
        Texture2D screenShot = TakeCanvasScreenshot();

        TextureScale.ScaleTextureToMaxSize(screenShot, 1024);

        if (Watermark.instance.WatermarkIsVisible)
        {
            Debug.Log("Including watermark");
            var watermark = Watermark.instance.WatermarkSprite.texture;
            // The watermark is scaled to 5 percent of the screenshot height, keeping its aspect
            // ratio. Example: a height of 1024 gives 51 px (from 51.2), with the width scaled by
            // the same factor.
            int watermarkHeight = Mathf.RoundToInt(screenShot.height * 0.05f);
            float factor = (float)watermarkHeight / watermark.height;

            var watermarkRescaled = new Texture2D(watermark.width, watermark.height, watermark.format, false)
            { filterMode = watermark.filterMode };
            //Copy texture to rescale
            Graphics.CopyTexture(watermark, watermarkRescaled);
            TextureScale.Bilinear(watermarkRescaled, Mathf.RoundToInt(watermark.width * factor), watermarkHeight);

            TextureHelper.AddWatermark(screenShot, watermarkRescaled);
            Destroy(watermarkRescaled);
        }

        string savedPath = TextureHelper.SaveTexture(screenShot, string.Empty);

        // Android saves to the gallery and opens the share menu, whose button shares lastFileName;
        // iPhone shares directly; other platforms only log the saved path.
        if (Application.isMobilePlatform)
        {
            //Share image
            lastFileName = savedPath;

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    NativeToolkit.SaveImage(screenShot, System.DateTime.Now.Ticks.ToString() + ".png", "png");
                    HideAllContextMenus();
                    AndroidShareContextMenu.gameObject.SetActive(true);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    NativeShare.Share(string.Empty, savedPath, string.Empty, string.Empty, "image/png", true, string.Empty);
                    break;
            }

        }
        else
        {
            Debug.Log(savedPath);
        }
        ShareButton.GetComponent<LoadingAnimation>().enabled = false;

        Destroy(screenShot);


        // The count is read before it is increased, so the prompt is set on the 6th, 11th, 16th
        // export and so on. Example: 5 earlier exports gives 5 % 5 == 0.
        int imagesExported = PlayerPrefs.GetInt("imagesExported", 0);
        if (imagesExported % 5 == 0 && imagesExported > 0)
        {
            showRateMe = true;
        }
        PlayerPrefs.SetInt("imagesExported", imagesExported + 1);

        AnalyticsManager.instance.ImageExportEvent();

    }

    /// <summary>
    /// The four RectTransform corners are converted with a null camera and averaged into one screen
    /// point.
    /// </summary>
    public Vector3 GetCanvasCenterScreenSpace()
    {
        Vector3[] worldCorners = new Vector3[4];
        ScreenPart.GetWorldCorners(worldCorners);
        Vector2 canvCenter = new Vector2();
        foreach (Vector3 worldCorner in worldCorners)
        {
            canvCenter += RectTransformUtility.WorldToScreenPoint(null, worldCorner);
        }

        canvCenter /= worldCorners.Length;

        return canvCenter;
    }

    public List<Vector3> GetCanvasCornersScreenspace()
    {
        Vector3[] worldCorners = new Vector3[4];
        ScreenPart.GetWorldCorners(worldCorners);
        for (int i = 0; i < worldCorners.Length; i++)
        {
            worldCorners[i] = RectTransformUtility.WorldToScreenPoint(null, worldCorners[i]);
        }

        return worldCorners.ToList();
    }

    /// <summary>
    /// Stays null until HandleCanvasOffset records the first canvas center.
    /// </summary>
    Vector3? originalCanvasCenterWorldSpace = null;

    /// <summary>
    /// Calling this before the reference is recorded throws, because Value is read from an empty
    /// nullable.
    /// </summary>
    public Vector3 GetCanvasCenterOffsetWp()
    {
        var current = GetCanvasCenterWorldSpace();
        return originalCanvasCenterWorldSpace.Value - current;
    }

    Vector3 GetCanvasCenterWorldSpace()
    {
        var canvCenter = GetCanvasCenterScreenSpace();
        var pt = Camera.main.ScreenToWorldPoint(canvCenter);
        // z is zeroed so images placed here lie on the collage plane.
        pt.z = 0;
        return pt;
    }

    Texture2D TakeCanvasScreenshot()
    {
        Vector3[] worldCorners = new Vector3[4];
        ScreenPart.GetWorldCorners(worldCorners);

        Vector2 botLeft = RectTransformUtility.WorldToScreenPoint(null, worldCorners[0]);
        Vector2 topLeft = RectTransformUtility.WorldToScreenPoint(null, worldCorners[1]);
        Vector2 botRight = RectTransformUtility.WorldToScreenPoint(null, worldCorners[3]);

        // Example: bottom-left (100,200), top-left (100,900) and bottom-right (700,200) give a 600
        // by 700 capture starting at bottom-left.
        int width = Mathf.RoundToInt(Mathf.Abs(botRight.x - topLeft.x));
        int height = Mathf.RoundToInt(Mathf.Abs(botRight.y - topLeft.y));

        Texture2D screenShot = new Texture2D(width, height);
        Rect screenShotRect = new Rect(botLeft, new Vector2(width, height));
        screenShot.ReadPixels(screenShotRect, 0, 0, false);
        screenShot.Apply();

        return screenShot;
    }

    void OnApplicationQuit()
    {
        SaveCollage();
    }

    /// <summary>
    /// Saves when the app is sent to the background; resuming does nothing.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        //Opslaan bij het pauzeren of afsluiten van de app
        if (pause)
        {
            SaveCollage();
        }
    }

    void SetUndoState(string name)
    {
        // Textures are kept in memory so undo works without writing files; this replaces any
        // earlier snapshot.
        undoInfo = GetFullCollageInfo(true);
        UndoButton.RotWobble(1f);

        SetUndoSprite(name);
    }

    void SetUndoSprite(string name)
    {
        // A missing name logs an error and keeps the current icon.
        var undoButton = UndoButtonSprites.FirstOrDefault(x => x.Name == name);
        if (undoButton == null)
        {
            Debug.LogError("No undo icon for " + name);
            return;
        }

        UndoButton.Image.sprite = undoButton.Sprite;
    }

    public void SaveCollage()
    {
        // In disk mode, textures not saved yet are written to "tmp" first, so the JSON only stores
        // paths.
        FullCollageInfo inf = GetFullCollageInfo();
        string json = JsonUtility.ToJson(inf);
        Debug.Log("saved collage! " + json);
        PlayerPrefs.SetString("collage", json);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Texture references for the undo snapshot. It is cleared when a new snapshot is taken, so the
    /// indices stored as TexturePath are valid only for the newest snapshot.
    /// </summary>
    List<Texture2D> storedTextures = new List<Texture2D>();

    FullCollageInfo GetFullCollageInfo(bool storeTexturesInMemory = false)
    {
        var infos = new List<CollageImageInfo>();

        if (storeTexturesInMemory)
        {
            storedTextures.Clear();
        }


        foreach (var img in AllImages)
        {
            var value = CollageImageInfo.GetFromCollageImage(img);
            if (!storeTexturesInMemory)
            {
                // Each texture is written to disk only once; the path is then cached on the image
                // and reused by later saves.
                if (img.TexturePath == string.Empty)
                {
                    img.TexturePath = value.TexturePath = TextureHelper.SaveTexture(img.SpriteRenderer.sprite.texture, "tmp");
                }
                else
                {
                    value.TexturePath = img.TexturePath;
                }
            }
            else
            {
                storedTextures.Add(img.SpriteRenderer.sprite.texture);
                // In memory mode, TexturePath holds the list index as text. Example: three images
                // give "0", "1" and "2".
                value.TexturePath = (storedTextures.Count - 1).ToString();
            }

            infos.Add(value);
        }

        var fullinfo = new FullCollageInfo()
        {
            Infos = infos,
            ActiveFilter = FilterController.instance.FilterMaterialIndex,
            TexturesStoredInMemory = storeTexturesInMemory
        };


        return fullinfo;
    }

    void LoadFullCollageInfo(FullCollageInfo allInfo)
    {
        foreach (var inf in allInfo.Infos)
        {
            Texture2D original = null;
            // A texture that fails to load is logged and that image is skipped, while the rest of
            // the collage still loads.
            try
            {
                if (allInfo.TexturesStoredInMemory)
                {
                    original = storedTextures[int.Parse(inf.TexturePath)];
                }
                else
                {
                    original = TextureHelper.LoadTexture(inf.TexturePath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            if (original != null)
            {
                CollageImage img = CreateImage(original, inf.PixelsPerUnit);
                if (!allInfo.TexturesStoredInMemory)
                {
                    // Only disk paths are copied back, since memory indices have no meaning after
                    // the snapshot is consumed.
                    img.TexturePath = inf.TexturePath;
                }
                inf.SetToCollageImage(img);
            }

        }

        // The filter is restored after the images so the button sprite matches the loaded index.
        FilterController.instance.SetFilterIndex(allInfo.ActiveFilter);
        SetFilterToolSprite();
    }

    void LoadCollage()
    {
        // Without a saved collage the current canvas is left as it is.
        if (!PlayerPrefs.HasKey("collage")) return;

        // Images are removed at once before parsing, so unreadable JSON leaves an empty canvas.
        DestroyAllImages();

        string json = PlayerPrefs.GetString("collage");
        FullCollageInfo allInfo = null;

        try
        {
            allInfo = JsonUtility.FromJson<FullCollageInfo>(json);
        }
        catch { }

        if (allInfo == null) return;

        LoadFullCollageInfo(allInfo);

        // The plus button stops wobbling once a saved collage brings back at least one image.
        if (AllImages.Count > 0)
        {
            SetPlusWobbleEnabled(false);
        }

    }

}
