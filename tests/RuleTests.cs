/*
 * xUnit tests for the geometry helpers, the polygon sprite splitter, texture scaling and
 * watermarking, and for app-wide behaviour such as undo, cut depth, input clearing and save/load.
 * The app-wide tests drive an App harness with a newline-separated script of taps, presses, moves,
 * releases, waits and typed text, then inspect app.Main.AllImages. The splitter tests go through
 * Split, which resets EngineLoop and builds a fresh sprite for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: the cut's geometry and splitting, undo, layers, save and load, textures.</summary>
public class RuleTests
{
    static readonly Color Red = new Color(1f, 0f, 0f);
    static readonly string RedPicture = App.Picture(400, 300, Red);
    static readonly string TallPicture = App.Picture(100, 400, new Color(0f, 0f, 1f));

    /// <summary>
    /// Corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1), so with x0&lt;x1 and y0&lt;y1 the outline is
    /// traced counterclockwise.
    /// </summary>
    static List<Vector2> Square(float x0, float y0, float x1, float y1)
    {
        return new List<Vector2> { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };
    }

    [Fact]
    public void MathHelper_ContainsPoint_TellsInsideFromOutside_InAConcaveOutline()
    {
        // An L shape: a 10 by 10 square missing its top-right 6 by 6 block. The point (8,8) sits
        // in that notch, so this checks concave handling and not just the bounding box.
        var l = new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 4), new Vector2(4, 4), new Vector2(4, 10), new Vector2(0, 10) };
        Assert.True(MathHelper.ContainsPoint(l, new Vector2(2, 8)));
        Assert.True(MathHelper.ContainsPoint(l, new Vector2(8, 2)));
        Assert.False(MathHelper.ContainsPoint(l, new Vector2(8, 8)));
        Assert.False(MathHelper.ContainsPoint(l, new Vector2(-1, 2)));
    }

    [Fact]
    public void MathHelper_LineSegmentIntersect_CrossingTouchingCollinearAndApart()
    {
        Assert.True(MathHelper.LineSegmentIntersect(new Vector2(0, 0), new Vector2(4, 4), new Vector2(0, 4), new Vector2(4, 0)));
        Assert.True(MathHelper.LineSegmentIntersect(new Vector2(0, 0), new Vector2(4, 0), new Vector2(2, 0), new Vector2(2, 3)));
        // Collinear segments that overlap (3..4 on the x axis) count as intersecting. The next
        // line's collinear pair, with a gap from 4 to 5, does not.
        Assert.True(MathHelper.LineSegmentIntersect(new Vector2(0, 0), new Vector2(4, 0), new Vector2(3, 0), new Vector2(6, 0)));
        Assert.False(MathHelper.LineSegmentIntersect(new Vector2(0, 0), new Vector2(4, 0), new Vector2(5, 0), new Vector2(6, 0)));
        Assert.False(MathHelper.LineSegmentIntersect(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 1), new Vector2(4, 1)));
    }

    [Fact]
    public void MathHelper_Angle_CountsCounterclockwiseFromTheRight()
    {
        Assert.Equal(90f, MathHelper.Angle(Vector2.zero, new Vector2(0, 2)), 3);
        // A straight-down vector gives 270 rather than -90, so angles are reported in the 0 to 360
        // range.
        Assert.Equal(270f, MathHelper.Angle(Vector2.zero, new Vector2(0, -2)), 3);
    }

    [Fact]
    public void Polygon_NeedsThreePoints_AndIsFalseOutsideItsBounds()
    {
        Assert.Throws<ArgumentException>(() => new LorlaroPolygon(new List<Vector2> { Vector2.zero, Vector2.one }));
        var polygon = new LorlaroPolygon(Square(0, 0, 1, 1));
        Assert.True(polygon.IsInsideNonNormalized(new Vector2(0.5f, 0.5f)));
        Assert.False(polygon.IsInsideNonNormalized(new Vector2(1.5f, 0.5f)));
    }

    /// <summary>
    /// With pixels-per-unit equal to size, the sprite spans exactly one world unit centred on
    /// position. ProcessImage runs runs-1 times first, and only the last call's pieces are
    /// returned.
    /// </summary>
    static List<PolygonSpriteSplitter.SplitImage> Split(List<Vector2> outline, Vector3 position, int runs = 1, int size = 100)
    {
        EngineLoop.Reset();
        var go = new GameObject("picture");
        go.transform.position = position;
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = Sprite.Create(App.Filled(size, size, Red), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
        var splitter = new PolygonSpriteSplitter(renderer, new LorlaroPolygon(outline));
        for (; runs > 1; runs--)
        {
            splitter.ProcessImage();
        }
        return splitter.ProcessImage();
    }

    [Fact]
    public void Splitter_CutsTheInsideFromTheOutside_WhereverThePictureStands()
    {
        // A half-unit square centred on the picture at (5,2) covers 50 of 100 pixels. The inside
        // piece is 53 wide, centred (offset x near 0), and opaque at its middle. The outside piece
        // is 103 wide, with a transparent hole at its centre and opaque corners.
        var pieces = Split(Square(4.75f, 1.75f, 5.25f, 2.25f), new Vector3(5f, 2f, 0f));
        Assert.Equal(2, pieces.Count);
        var inside = pieces.Single(p => p.ResultTexture.width < 100);
        Assert.Equal(53, inside.ResultTexture.width);
        Assert.Equal(0f, inside.WorldOffset.x, 1);
        Assert.Equal(255, inside.ResultTexture.GetPixels32()[27 * 53 + 27].a);
        var outside = pieces.Single(p => p != inside).ResultTexture;
        Assert.Equal(103, outside.width);
        Assert.Equal(0, outside.GetPixels32()[52 * 103 + 52].a);
        Assert.Equal(255, outside.GetPixels32()[5 * 103 + 5].a);
        // In a 500 px picture spanning -0.5..0.5, the cut overlaps x from -0.5 to 0.1, which is
        // 0.6 units or 300 px, giving 303. The full picture gives 503. These widths come from the
        // second ProcessImage call.
        Assert.Equal(new[] { 303, 503 }, Split(Square(-0.6f, -0.6f, 0.1f, 0.1f), Vector3.zero, runs: 2, size: 500).Select(p => p.ResultTexture.width));
    }

    [Fact]
    public void Splitter_DropsPiecesUnder32Pixels_EvenTheFirstFound_AndKeepsAWholeCoveredPicture()
    {
        // A 0.2-unit square is 20 px, below 32, so its piece is dropped and only the rest remains.
        Assert.Single(Split(Square(-0.1f, -0.1f, 0.1f, 0.1f), Vector3.zero));
        // Only 0.1 unit, or 10 px, of this square overlaps the picture corner. That piece is
        // dropped, yet the remaining piece is still transparent there.
        var corner = Assert.Single(Split(Square(-0.6f, -0.6f, -0.4f, -0.4f), Vector3.zero)).ResultTexture;
        Assert.Equal(0, corner.GetPixels32()[7 * corner.width + 7].a);
        var whole = Assert.Single(Split(Square(-1f, -1f, 1f, 1f), Vector3.zero));
        Assert.Equal(103, whole.ResultTexture.width);
    }

    [Fact]
    public void Undo_KeepsOneStepOnly()
    {
        using var app = new App();
        // After one mirror and two undos, scale x is back to 1 and the added picture is still
        // present, so the second undo does not step back any further.
        app.Add(RedPicture).Run("tap MirrorToolButton\ndown 270 470\nup\nwait 1\ntap UndoButton\nwait 1\ntap UndoButton\nwait 0.1");
        var image = Assert.Single(app.Main.AllImages);
        Assert.Equal(1f, image.transform.localScale.x, 2);
    }

    [Fact]
    public void Cut_PutsThePiecesAtTheOriginalsDepth()
    {
        using var app = new App();
        app.Add(RedPicture).Add(TallPicture);
        var tall = app.Main.AllImages[1];
        // After the tap, the drag traces a closed loop around the tall picture and ends 5 px from
        // its start. Its pieces are inserted before the tall picture, moving it from index 1 to 2
        // with sorting order 2.
        app.Run("tap CropButton\ndown 100 470\nup\ndown 60 400\nmove 160 400\nmove 160 540\nmove 60 540\nmove 60 405\nup\nwait 0.5");
        Assert.Equal(3, app.Main.AllImages.Count);
        Assert.Same(tall, app.Main.AllImages[2]);
        Assert.Equal(2, tall.SpriteRenderer.sortingOrder);
    }

    [Fact]
    public void ClearInputs_TheFingerThatPressedAButtonDoesNotActOnTheCanvas()
    {
        using var app = new App(RuntimePlatform.LinuxEditor, webcam: TallPicture);
        // The finger pressed before the buttons were tapped stays down through a 96 px move, yet
        // the first image stays at x 0.
        app.Add(RedPicture).Run("down 270 470\ntap PlusButton\ntap TakePhotoButton\nmove 366 470");
        Assert.Equal(0f, app.Main.AllImages[0].transform.position.x, 3);
        // A fresh press and the same 96 px drag move the new image by one unit.
        app.Run("up\ndown 270 470\nmove 366 470\nup");
        Assert.Equal(1f, app.Main.AllImages[1].transform.position.x, 2);
    }

    [Fact]
    public void SaveAndLoad_KeepsTheTextsBoxCollider_AndSurvivesABrokenSave()
    {
        string data;
        using (var app = new App())
        {
            data = app.Data;
            // Adds a text item typed as "hi", then quits so the collage is saved.
            app.Run("tap PlusButton\ntap TextToolButton\nhi\nwait 0.1\nquit");
        }
        using (var again = new App(data: data))
        {
            Assert.IsType<BoxCollider2D>(Assert.Single(again.Main.AllImages).Collider);
            // Overwrites the saved collage with invalid JSON. The next App must then start empty
            // instead of failing.
            PlayerPrefs.SetString("collage", "{not json");
            PlayerPrefs.Save();
        }
        using var broken = new App(data: data);
        Assert.Empty(broken.Main.AllImages);
    }

    [Fact]
    public void TextureScale_ShrinksOnlyWhatIsTooLarge_KeepingItsAspect()
    {
        var large = new Texture2D(2048, 1000);
        // The longest side 2048 halves to 1024 and the height scales by the same factor, 1000 to
        // 500.
        TextureScale.ScaleTextureToMaxSize(large, 1024);
        Assert.Equal((1024, 500), (large.width, large.height));
        var small = new Texture2D(800, 600);
        TextureScale.ScaleTextureToMaxSize(small, 1024);
        Assert.Equal((800, 600), (small.width, small.height));
    }

    [Fact]
    public void TextureScale_Bilinear_BlendsNeighbours()
    {
        var tex = new Texture2D(2, 1);
        tex.SetPixels(new[] { Color.black, Color.white });
        // Stretching 2 px to 3 puts the middle sample halfway between black and white, 0.5, while
        // the last sample keeps the last source pixel.
        TextureScale.Bilinear(tex, 3, 1);
        Assert.Equal(0.5f, tex.GetPixel(1, 0).r, 2);
        Assert.Equal(1f, tex.GetPixel(2, 0).r, 2);
    }

    [Fact]
    public void Watermark_IsBlendedByItsAlphaIntoTheBottomRightCorner()
    {
        var image = App.Filled(10, 10, Red);
        // The 4 by 2 watermark lands on x 6..9, y 0..1. There green goes from 0 to 0.5 at half
        // alpha. Column 5 and row 2 stay untouched, and the image's alpha stays 1.
        TextureHelper.AddWatermark(image, App.Filled(4, 2, new Color(1f, 1f, 1f, 0.5f)));
        Assert.Equal(0.5f, image.GetPixel(9, 0).g, 1);
        Assert.Equal(0.5f, image.GetPixel(6, 1).g, 1);
        Assert.Equal(0f, image.GetPixel(5, 0).g);
        Assert.Equal(0f, image.GetPixel(9, 2).g);
        Assert.Equal(1f, image.GetPixel(9, 0).a);
    }
}
