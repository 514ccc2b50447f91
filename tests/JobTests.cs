/*
 * Drives the whole app through App by tapping named buttons, touching and dragging screen points,
 * waiting and answering dialogs from the same command script, then checks the scene, the log, the
 * files in the data folder and PlayerPrefs. Two pictures are written once for the class and
 * reused: a 400 × 300 red one and a 100 × 400 blue one, whose widths tell a test which file was
 * loaded. Some facts set static stub state, such as the ad answer or whether the store pays, and
 * read singletons like Purchaser.instance, so they rely on tests running one at a time. Screen
 * points map to world units at 96 pixels a unit, as the drag and placement checks show.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of JOBS.md, run as a user runs it from the player.</summary>
public class JobTests
{
    static readonly string Red = App.Picture(400, 300, new Color(1f, 0f, 0f));
    static readonly string Blue = App.Picture(100, 400, new Color(0f, 0f, 1f));
    /// <summary>
    /// Screen point that hits the topmost picture at the canvas centre, where Add places each one.
    /// </summary>
    const string Centre = "270 470";

    static Text Text(App app, string name) { return app.Find(name).GetComponent<Text>(); }

    [Fact]
    public void Start_ActivatesTheHandTool()
    {
        using var app = new App();
        // A tenth of a second is enough for the hand tool to be active and named.
        app.Run("wait 0.1");
        Assert.Equal(MainController.Tool.HandTool, app.Main.ActiveTool);
        Assert.Equal("hand", Text(app, "ActiveToolText").text);
    }

    [Fact]
    public void Gallery_AddsThePictureAtTheCentreGrowingFromZero_AndCancelAddsNothing()
    {
        using var app = new App();
        // The empty line answers the gallery dialog, which cancels, so nothing is added even after
        // half a second.
        app.Run("tap PlusButton\ntap GalleryButton\n\nwait 0.5");
        Assert.Empty(app.Main.AllImages);
        app.Run("tap PlusButton\ntap GalleryButton\n" + Red);
        var image = Assert.Single(app.Main.AllImages);
        // Checked before any wait: a new picture starts near scale zero and grows, reaching 1
        // after a second.
        Assert.True(image.transform.localScale.x < 0.3f);
        app.Run("wait 1");
        Assert.Equal(1f, image.transform.localScale.x, 2);
        Assert.Equal(0f, image.transform.position.x, 3);
        // The picture lands 10 screen pixels below the canvas centre; at 96 pixels a unit that is
        // -10/96.
        Assert.Equal(-10f / 96f, image.transform.position.y, 3);
        Assert.StartsWith(Red, image.UniqueId);
    }

    [Fact]
    public void Photo_OnThePhoneTakesTheShot_InTheEditorTheWebcamFrame()
    {
        using (var phone = new App(RuntimePlatform.IPhonePlayer))
        {
            // On the phone the photo dialog reads its path from the next script line, here the 100
            // px wide blue picture; in the editor the webcam frame is taken instead, here the 400
            // px red one, and no dialog line is needed.
            phone.Run("tap PlusButton\ntap TakePhotoButton\n" + Blue + "\nwait 0.1");
            Assert.Equal(100, Assert.Single(phone.Main.AllImages).SpriteRenderer.sprite.texture.width);
        }
        using var editor = new App(RuntimePlatform.LinuxEditor, webcam: Red);
        editor.Run("tap PlusButton\ntap TakePhotoButton\nwait 0.1");
        Assert.Equal(400, Assert.Single(editor.Main.AllImages).SpriteRenderer.sprite.texture.width);
    }

    [Fact]
    public void ImageLimit_RefusesTheFourthPicture_CopiesDoNotCount()
    {
        using var app = new App();
        app.Add(Red).Add(Blue);
        app.Run("tap PlusButton");
        Assert.Equal("2/3", Text(app, "ImageLimitText").text);
        // Tapping PlusButton again closes the open menu; then a copy of the top picture and a text
        // picture are added. Four pictures are placed, yet the limit reads 3/3: red, blue and the
        // text count, the copy does not.
        app.Run("tap PlusButton\ntap CopyButton\ndown " + Centre + "\nup\ntap PlusButton\ntap TextToolButton\nhi\nwait 0.1");
        Assert.Equal(4, app.Main.AllImages.Count);
        app.Run("tap PlusButton");
        // With the limit reached, the plus button opens the limit menu instead of the add menu.
        Assert.True(app.Shown("ImageLimitReachedMenu"));
        Assert.False(app.Shown("PlusContextMenu"));
        Assert.Equal("you used 3/3 images", Text(app, "ImageLimitTextInMenu").text);
    }

    [Fact]
    public void RemoteLimit_IsTaken_NeverBelowThePlacedImages_AndClearingReturnsToIt()
    {
        string data = Directory.CreateTempSubdirectory("collage").FullName;
        // The remote settings file is read from the data folder at start-up, so it is written
        // before App is built.
        File.WriteAllText(Path.Combine(data, "remote-settings.json"), "{\"ImageLimit\": 5}");
        using (var app = new App(data: data))
        {
            app.Run("wait 0.1");
            Assert.Equal(5, app.Main.ImageLimit);
            app.Add(Red).Add(Blue).Run("quit");
        }
        File.WriteAllText(Path.Combine(data, "remote-settings.json"), "{\"ImageLimit\": 1}");
        using var again = new App(data: data);
        again.Run("wait 0.1");
        // Two pictures were saved in the first run, so a remote limit of 1 is raised to 2;
        // clearing the canvas drops the limit back to the remote 1.
        Assert.Equal(2, again.Main.ImageLimit);
        again.Run("tap HamburgerButton\ntap ClearButton\nwait 0.1");
        Assert.Equal(1, again.Main.ImageLimit);
    }

    [Fact]
    public void WatchAd_AFinishedAdRaisesTheLimit_ASkippedOneGivesNothing()
    {
        using var app = new App();
        app.Add(Red).Add(Blue).Add(Red);
        // Three pictures fill the default limit of 3; a finished ad raises it by one, to 4.
        app.Run("tap PlusButton\ntap WatchAdButton");
        Assert.Equal(4, app.Main.ImageLimit);
        // With the ad skipped, the fourth picture fills the limit of 4 again and watching adds
        // nothing.
        Advertisement.Answer = ShowResult.Skipped;
        app.Add(Blue).Run("tap PlusButton\ntap WatchAdButton");
        Assert.Equal(4, app.Main.ImageLimit);
    }

    [Fact]
    public void BuyPremium_TheStoreAnswersUnpaid()
    {
        using var app = new App();
        app.Add(Red).Add(Blue).Add(Red);
        // The unpaid store makes the purchase fail; the purchaser clears its buying flag, the
        // share button's loading animation stops and the limit of 3 still holds.
        app.Run("tap PlusButton\ntap BuyAppButton\nwait 0.2");
        Assert.Contains("OnPurchaseFailed", app.Log);
        Assert.False(app.Main.HasPremium);
        Assert.False(Purchaser.instance.IsBuyingPremium);
        Assert.False(app.Main.ShareButton.GetComponent<LoadingAnimation>().enabled);
        Assert.True(app.Main.ImageLimitReached());
    }

    [Fact]
    public void BuyPremium_WhenATestSetsTheStoreToPay_LiftsLimitAndWatermark()
    {
        using var app = new App();
        // Set after App is built; from here InitiatePurchase hands the product straight to
        // ProcessPurchase.
        UnityPurchasing.StorePays = true;
        app.Run("tap HamburgerButton\ntap BuyPremiumSidebar\nwait 0.2");
        Assert.True(app.Main.HasPremium);
        Assert.True(app.Shown("BoughtPremiumMenu"));
        Assert.False(app.Main.BuyPremiumSidebar.gameObject.activeSelf);
        Assert.False(app.Main.RestorePurchaseButton.gameObject.activeSelf);
        Assert.False(Watermark.instance.WatermarkImage.enabled);
        Assert.False(app.Main.ImageLimitReached());
        Assert.Equal(1, PlayerPrefs.GetInt("premium"));
    }

    [Fact]
    public void RestorePurchases_RunsOnIPhone_IsUnsupportedInTheEditor_HiddenOnAndroid()
    {
        // On iPhone the restore runs and reports success though nothing is bought; the editor logs
        // that restoring is unsupported; on Android the restore button is hidden from the start.
        using (var phone = new App(RuntimePlatform.IPhonePlayer))
        {
            phone.Run("tap HamburgerButton\ntap RestorePurchaseButton");
            Assert.Contains("RestorePurchases continuing: True", phone.Log);
            Assert.False(phone.Main.HasPremium);
        }
        using (var editor = new App(RuntimePlatform.LinuxEditor))
        {
            editor.Run("tap HamburgerButton\ntap RestorePurchaseButton");
            Assert.Contains("Not supported on this platform", editor.Log);
        }
        using var android = new App();
        Assert.False(android.Main.RestorePurchaseButton.gameObject.activeSelf);
    }

    [Fact]
    public void HandTool_DragsDoubleTapsPinchesAndScrolls()
    {
        using var app = new App(RuntimePlatform.LinuxEditor);
        app.Add(Red).Add(Blue);
        var blue = app.Main.AllImages[1];
        // Dragging 96 px right moves blue one world unit right; scroll 2 during the drag turns it
        // to 350°, that is 10° clockwise.
        app.Run("down " + Centre + "\nmove 366 470\nscroll 2\nup");
        Assert.Equal(1f, blue.transform.position.x, 2);
        Assert.Equal(350f, blue.transform.localEulerAngles.z, 1);
        // The half-second wait keeps earlier taps out of the double tap. A double tap on blue
        // sends it to the back, first in AllImages with sorting order 0; a second double tap
        // brings it forward again.
        app.Run("wait 0.5\ndown 366 700\nup\ndown 366 700\nup");
        Assert.Same(blue, app.Main.AllImages[0]);
        Assert.Equal(0, blue.SpriteRenderer.sortingOrder);
        app.Run("wait 0.5\ndown 366 700\nup\ndown 366 700\nup");
        Assert.Same(blue, app.Main.AllImages[1]);
        // Two-finger pinch: fingers 0 and 1 start 100 px apart and spread to 400 px apart, leaving
        // blue at scale 3.8.
        app.Run("wait 0.5\ndown 300 470\ndown 400 470 1\nmove 200 470\nmove 600 470 1\nup\nup 1");
        Assert.Equal(3.8f, blue.transform.localScale.x, 3);
        // Finger 0 starts 100 px above finger 1 and moves to 5 px right of it: the line between
        // them turns a quarter clockwise, taking blue from 350° to 260°, while their distance
        // falls from 100 to 5 px and blue ends at scale 0.2.
        app.Run("down 300 570\ndown 300 470 1\nmove 305 470\nup\nup 1");
        Assert.Equal(0.2f, blue.transform.localScale.y, 3);
        Assert.Equal(260f, blue.transform.localEulerAngles.z, 1);
    }

    [Fact]
    public void Copy_PutsTheCopyAboveItsSource_ShiftedRightAndDown()
    {
        using var app = new App();
        app.Add(Red).Add(Blue);
        var red = app.Main.AllImages[0];
        // The tap at 50 300 lands on the red picture, not on blue.
        app.Run("tap CopyButton\ndown 50 300\nup\nwait 1");
        Assert.Equal(3, app.Main.AllImages.Count);
        // The copy sits at index 1, right above its source at 0 and below blue, now at 2.
        var copy = app.Main.AllImages[1];
        Assert.NotSame(red, copy);
        Assert.Equal(red.UniqueId, copy.UniqueId);
        Assert.Equal(red.transform.position + new Vector3(0.2f, -0.2f, 0f), copy.transform.position);
        Assert.Equal(1f, copy.transform.localScale.x, 2);
        // The copy's renderer field refers to its own component, not to the source's.
        Assert.Same(copy.SpriteRenderer, copy.GetComponent<SpriteRenderer>());
        Assert.Equal(MainController.Tool.HandTool, app.Main.ActiveTool);
    }

    [Fact]
    public void Delete_ShrinksTheImageAway()
    {
        using var app = new App();
        app.Add(Red);
        var red = app.Main.AllImages[0];
        app.Run("tap DeleteButton\ndown " + Centre + "\nup");
        // The picture leaves AllImages at once but is destroyed only after shrinking; these null
        // checks use the engine object's == operator, which reports a destroyed object as null.
        Assert.Empty(app.Main.AllImages);
        Assert.True(red != null);
        app.Run("wait 1");
        Assert.True(red == null);
    }

    [Fact]
    public void Mirror_TurnsTheImageToItsMirroredScale()
    {
        using var app = new App();
        app.Add(Red);
        app.Run("tap MirrorToolButton\ndown " + Centre + "\nup\nwait 1");
        // Over the wait the mirrored picture's x scale turns from 1 to -1.
        Assert.Equal(-1f, app.Main.AllImages[0].transform.localScale.x, 2);
    }

    [Fact]
    public void Cut_SplitsIntoTheInsideAndOutsidePieces_AndRefusesACrossingPoint()
    {
        using var app = new App();
        app.Add(Red);
        string id = app.Main.AllImages[0].UniqueId;
        app.Run("tap CropButton\ndown " + Centre + "\nup");
        Assert.Equal("cut!", Text(app, "ActiveToolText").text);
        // The last segment, from 300 550 to 200 350, crosses the first one at 225 400, so that
        // point is refused.
        app.Run("down 150 400\nmove 300 400\nmove 300 550\nmove 200 350\nup");
        Assert.Contains("Didn't add point", app.Log);
        // Continues the kept outline with 150 550 and 150 405, 5 px from its start, closing a 150
        // px square; the cut gives the piece inside, 124 texture pixels wide, and the piece
        // outside, both keeping the source's id.
        app.Run("down 150 550\nmove 150 405\nup\nwait 0.5");
        Assert.Equal(2, app.Main.AllImages.Count);
        Assert.All(app.Main.AllImages, i => Assert.Equal(id, i.UniqueId));
        var inside = app.Main.AllImages.Single(i => i.SpriteRenderer.sprite.texture.width < 200);
        Assert.Equal(124, inside.SpriteRenderer.sprite.texture.width);
        Assert.Equal(-0.44f, inside.transform.position.x, 1);
    }

    [Fact]
    public void Text_AddsAnImageOfTheTextWithABoxCollider_EmptyAddsNothing()
    {
        using var app = new App();
        // An empty line answers the text prompt and adds nothing.
        app.Run("tap PlusButton\ntap TextToolButton\n\nwait 0.1");
        Assert.Empty(app.Main.AllImages);
        app.Run("tap PlusButton\ntap TextToolButton\nhello\nwait 0.1");
        var text = Assert.Single(app.Main.AllImages);
        Assert.IsType<BoxCollider2D>(text.Collider);
        // The text picture's bottom-left texture pixel is black.
        Assert.Equal(Color.black, (Color)text.SpriteRenderer.sprite.texture.GetPixel(0, 0));
        Assert.Equal(MainController.Tool.HandTool, app.Main.ActiveTool);
    }

    [Fact]
    public void Filters_StepAndWrap_ShowTheirNameForAWhile_AndAreSaved()
    {
        using var app = new App();
        app.Run("tap FilterToolButton");
        // Each tap steps the filter and shows its name for less than 0.7 s; the button's sprite
        // follows the filter.
        Assert.Equal("filter 1", Text(app, "ActiveToolText").text);
        Assert.Equal("filter1", app.Main.FilterToolButton.Image.sprite.name);
        app.Run("wait 0.7");
        Assert.Equal("hand", Text(app, "ActiveToolText").text);
        // Filters 2 and 3 follow, and the third tap wraps to no filter.
        app.Run("tap FilterToolButton\ntap FilterToolButton\ntap FilterToolButton");
        Assert.Equal("no filter", Text(app, "ActiveToolText").text);
        // A tool tap replaces the shown name; the saved collage JSON keeps ActiveFilter 1.
        app.Run("tap FilterToolButton\nwait 0.7\ntap CopyButton");
        Assert.Equal("copy", Text(app, "ActiveToolText").text);
        Assert.Contains("\"ActiveFilter\":1", PlayerPrefs.GetString("collage"));
    }

    [Fact]
    public void Undo_RestoresTheStepBefore_AndWhileCuttingDropsOnlyTheOutline()
    {
        using var app = new App();
        app.Add(Red);
        // Undo brings the mirrored picture's x scale back to 1.
        app.Run("tap MirrorToolButton\ndown " + Centre + "\nup\nwait 1\ntap UndoButton\nwait 1");
        Assert.Equal(1f, app.Main.AllImages[0].transform.localScale.x, 2);
        // While cutting, undo drops the outline points but keeps the crop tool; a further undo
        // leaves it for the hand tool without changing the picture.
        app.Run("tap CropButton\ndown " + Centre + "\nup\ndown 150 400\nmove 300 400\nup\ntap UndoButton");
        Assert.Equal(MainController.Tool.CropTool, app.Main.ActiveTool);
        Assert.Empty(app.Main.GetComponent<PolygonBuilder>().Points);
        app.Run("tap UndoButton\nwait 1");
        Assert.Equal(MainController.Tool.HandTool, app.Main.ActiveTool);
        Assert.Single(app.Main.AllImages);
    }

    [Fact]
    public void Clear_EmptiesTheCanvasAndTheSavedCollage()
    {
        using var app = new App();
        // The hand tool is chosen again before clearing, so Clear runs from the sidebar with a
        // filter set.
        app.Add(Red).Run("tap FilterToolButton\ntap CopyButton\ntap HandButton\ntap HamburgerButton\ntap ClearButton\nwait 1");
        Assert.Empty(app.Main.AllImages);
        Assert.Equal(0, FilterController.instance.FilterMaterialIndex);
        Assert.False(app.Main.UndoButton.Image.enabled);
        Assert.Empty(Directory.GetFiles(Path.Combine(app.Data, "tmp")));
        Assert.False(app.Main.Sidebar.IsOpen);
        Assert.False(PlayerPrefs.HasKey("collage"));
        Assert.Equal(0, app.Main.CollageParent.transform.childCount);
    }

    [Fact]
    public void Share_OnAndroid_SavesTheCanvasWithWatermark_AndSharesFromItsMenu()
    {
        using var app = new App();
        app.Add(Red).Run("tap ShareButton\nwait 1.1");
        // Sharing on Android writes one PNG into the data folder and a copy into its Gallery
        // folder.
        string png = Assert.Single(Directory.GetFiles(app.Data, "*.png"));
        Assert.Single(Directory.GetFiles(Path.Combine(app.Data, "Gallery")));
        var shot = new Texture2D(2, 2);
        shot.LoadImage(File.ReadAllBytes(png));
        Assert.Equal(500, shot.width);
        // The probes bound a 124 × 31 pixel corner at the bottom right of the 500 px wide shot:
        // its inner corner pixel is white, the pixels just left of it and just above it are not.
        Assert.Equal(Color.white, (Color)shot.GetPixel(shot.width - 124, 30));
        Assert.NotEqual(Color.white, (Color)shot.GetPixel(shot.width - 125, 0));
        Assert.NotEqual(Color.white, (Color)shot.GetPixel(shot.width - 1, 31));
        Assert.Equal(new Color(1f, 0f, 0f), (Color)shot.GetPixel(shot.width / 2, shot.height / 2));
        Assert.True(app.Shown("AndroidShareContextMenu"));
        app.Run("tap AndroidShareButton");
        Assert.Contains("Shared: " + png, app.Log);
    }

    [Fact]
    public void Share_ShowsTheRatePromptOnTheSixthExport_NotTheFifth_AndOnlyOnce()
    {
        using var app = new App(RuntimePlatform.LinuxEditor);
        app.Add(Red);
        // Five exports, each given 1.1 s to finish, show no rate prompt; the sixth does.
        for (int i = 0; i < 5; i++) app.Run("tap ShareButton\nwait 1.1");
        Assert.DoesNotContain("Rate prompt", app.Log);
        app.Run("tap ShareButton\nwait 1.1");
        Assert.Contains("Rate prompt", app.Log);
        // With the export count set to 10 the prompt is skipped; Split giving two pieces means
        // Rate prompt was logged exactly once.
        PlayerPrefs.SetInt("imagesExported", 10);
        app.Run("tap ShareButton\nwait 1.1");
        Assert.Contains("Not showing rate me", app.Log);
        Assert.Equal(2, app.Log.Split("Rate prompt").Length);
    }

    [Fact]
    public void SaveAndRestore_BringsTheCollageBack_SkippingMissingTextures()
    {
        string data;
        string id;
        using (var app = new App())
        {
            data = app.Data;
            // Blue is dragged one unit right and filter 1 chosen before the run quits; the next
            // start must restore both.
            app.Add(Red).Add(Blue).Run("down " + Centre + "\nmove 366 470\nup\ntap FilterToolButton\ntap CopyButton\npause\nquit");
            id = app.Main.AllImages[1].UniqueId;
        }
        using (var again = new App(data: data))
        {
            Assert.Equal(2, again.Main.AllImages.Count);
            Assert.Equal(id, again.Main.AllImages[1].UniqueId);
            Assert.Equal(1f, again.Main.AllImages[1].transform.position.x, 2);
            Assert.Equal(1, FilterController.instance.FilterMaterialIndex);
            // Deleting the red texture makes the next start skip that picture and keep only blue.
            File.Delete(again.Main.AllImages[0].TexturePath);
        }
        using var third = new App(data: data);
        Assert.Equal(id, Assert.Single(third.Main.AllImages).UniqueId);
    }

    [Fact]
    public void EditorKeys_AddSaveLoadUndoAndQuit()
    {
        using var app = new App(RuntimePlatform.LinuxEditor);
        // Count trace: F1 gives one picture, F2 then F3 give two with the text as a box-collided
        // image, F1 then F4 leave two, and Add then F5 leave two again; F6 resets the palette and
        // Escape quits.
        app.Run("key F1\nwait 0.5");
        Assert.Single(app.Main.AllImages);
        TextToolCamera.instance.SetText("ab");
        app.Run("key F2\nkey F3");
        Assert.Equal(2, app.Main.AllImages.Count);
        Assert.IsType<BoxCollider2D>(app.Main.AllImages[1].Collider);
        app.Run("key F1\nkey F4");
        Assert.Equal(2, app.Main.AllImages.Count);
        app.Main.ColorPalette = "cutting";
        app.Run("key F6");
        Assert.Equal("default", app.Main.ColorPalette);
        app.Add(Red).Run("key F5");
        Assert.Equal(2, app.Main.AllImages.Count);
        app.Run("key Escape\nshow");
        Assert.True(app.Player.Quit);
    }

    [Fact]
    public void AddMenu_OpensAndClosesAndStopsThePlusWobble()
    {
        using var app = new App();
        app.Run("tap PlusButton");
        Assert.True(app.Shown("PlusContextMenu"));
        // Opening the menu stops the plus button's wobble and swaps its sprite to minus.
        Assert.False(app.Main.PlusButton.GetComponent<Wobble>().WobbleEnabled);
        Assert.Equal("minus", app.Main.PlusButton.Image.sprite.name);
        app.Run("tap PlusButton");
        Assert.False(app.Shown("PlusContextMenu"));
    }

    [Fact]
    public void Sidebar_TogglesButNotWhileSharing_AndAboutOpensTheStudioAddress()
    {
        using var app = new App();
        app.Run("tap HamburgerButton");
        Assert.True(app.Main.Sidebar.IsOpen);
        // The about entry logs the address it opens and the hamburger then closes the sidebar;
        // once sharing has started the hamburger does not open it.
        app.Run("tap AboutAldetroButton\ntap HamburgerButton");
        Assert.Contains("OpenURL: http://studio.example/", app.Log);
        Assert.False(app.Main.Sidebar.IsOpen);
        app.Add(Red).Run("tap ShareButton\ntap HamburgerButton");
        Assert.False(app.Main.Sidebar.IsOpen);
    }

    [Fact]
    public void Watermark_OpensItsMenuWhoseButtonBuys_NotWhileCutting()
    {
        using var app = new App();
        app.Add(Red).Run("tap Watermark");
        Assert.True(Watermark.instance.WatermarkImage.enabled);
        Assert.True(app.Shown("WatermarkContextMenu"));
        app.Run("tap WatermarkBuyButton");
        Assert.Contains("OnPurchaseFailed", app.Log);
        // In the crop tool, tapping the watermark opens no menu.
        app.Run("tap CropButton\ndown " + Centre + "\nup\ntap Watermark");
        Assert.False(app.Shown("WatermarkContextMenu"));
    }

    [Fact]
    public void Hints_PickTextAndHighlights_WhileCuttingOnlyTheChosenImage()
    {
        using var app = new App();
        app.Add(Blue).Add(Red).Run("tap CopyButton");
        // The copy tool shows the pick hint and makes every picture noticeable; choosing red, on
        // top at the centre, for cutting hides the hint, selects red and hides blue.
        Assert.True(app.Shown("PickImageText"));
        Assert.All(app.Main.AllImages, i => Assert.Equal(CollageImage.HighlightState.Noticeable, i.Highlight));
        app.Run("tap CropButton\ndown " + Centre + "\nup");
        Assert.False(app.Shown("PickImageText"));
        Assert.Equal(CollageImage.HighlightState.Selected, app.Main.AllImages[1].Highlight);
        Assert.Equal(CollageImage.HighlightState.Hidden, app.Main.AllImages[0].Highlight);
    }
}
