using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

/// <summary>
/// Cuts a sprite's texture along a polygon. Each connected area of pixels that are all inside or
/// all outside the polygon becomes one part.
/// </summary>
public class PolygonSpriteSplitter
{
    /// <summary>
    /// Parts whose bounding box spans less than this many pixels on either axis are dropped.
    /// </summary>
    private const int SplittedImageMin = 32;
    /// <summary>
    /// Border in pixels added on each side of every part.
    /// </summary>
    private const int SplittedImagePadding = 2;

    private SpriteRenderer spriteRenderer;
    private Sprite sprite;
    private LorlaroPolygon polygon;
    private Color32[] texturePixels;
    private int finishCount;
    private Mutex mutex;

    private bool[,] inOut;
    private int texWidth;
    private int texHeight;
    private float ppu;
    private Matrix4x4 localToWorld;

    public PolygonSpriteSplitter(SpriteRenderer spriteRenderer, LorlaroPolygon polygon)
    {
        this.spriteRenderer = spriteRenderer;
        this.polygon = polygon;
        this.sprite = this.spriteRenderer.sprite;
    }

    /// <summary>
    /// Create an array for caching which pixel is inside the polygon and which is outside
    /// </summary>
    private void CreateInsideOutsideArray()
    {
        // Texture size, pixels per unit and the transform matrix are read here on the main thread.
        // The workers use only these cached copies, since most Unity APIs are main-thread only.
        inOut = new bool[sprite.texture.width, sprite.texture.height];
        texWidth = sprite.texture.width;
        texHeight = sprite.texture.height;
        ppu = this.sprite.pixelsPerUnit;
        localToWorld = spriteRenderer.transform.localToWorldMatrix;
        mutex = mutex ?? new Mutex();
        finishCount = 0;
        var threads = Mathf.Min(SystemInfo.processorCount, sprite.texture.height);
        // Rows are split evenly and the last thread also takes the remainder. Example: 100 rows on
        // 8 threads gives 12 rows each, and the last thread covers rows 84 to 100. Capping threads
        // at the height keeps blockSize at least 1.
        var blockSize = texHeight / threads;
        Debug.Log($"{texHeight}px high, {threads} threads, each doing {blockSize} pixels");
        for (int i = 0; i < threads; i++)
        {
            var dataObj = new InOutThreadData(blockSize * i, blockSize * (i + 1));
            if (i == threads - 1)// last
                dataObj.EndY = texHeight;
            var threadStart = new ParameterizedThreadStart(ThreadedInOutCheck);
            var thread = new Thread(threadStart);
            thread.Start(dataObj);
        }

        // Blocks the calling thread until every worker has counted itself finished, so inOut is
        // complete before the flood fill.
        while (finishCount < threads)
        {
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Function that is used by the threaded function to check whether each pixel is inside the polygon or not
    /// </summary>
    private void ThreadedInOutCheck(object d)
    {
        var data = d as InOutThreadData;
        for (int y = data.StartY; y < data.EndY; y++)
        {
            for (int x = 0; x < texWidth; x++)
            {
                Vector3 pixelPosition = PixelPositionToWorldPosition(new Vector2(x, y));
                bool isInside = polygon.IsInsideNonNormalized(pixelPosition);
                // Each thread writes only its own rows, so the writes never overlap.
                inOut[x, y] = isInside;
            }
        }

        // The mutex makes the shared counter increment atomic.
        mutex.WaitOne();
        finishCount += 1;
        mutex.ReleaseMutex();
    }

    /// <summary>
    /// Perform the flood fill algorithm to split the image into parts
    /// </summary>
    public List<SplitImage> ProcessImage(bool debug = false)
    {
        var sw = new Stopwatch();
        
        // Row-major with the bottom row first: pixel (x, y) is at y * width + x.
        texturePixels = sprite.texture.GetPixels32();

        int width = sprite.texture.width;
        int height = sprite.texture.height;

        // Build polygon in an array so we can use the estimation function
        sw.Start();
        CreateInsideOutsideArray();
        sw.Stop();
        Debug.Log($"Creating in out array took: {sw.ElapsedMilliseconds}ms");

        // 0 marks an unvisited pixel. Labels start at 1 and each fill uses a new one.
        int[,] partsOfImage = new int[width, height];
        
        sw.Reset();
        sw.Start();
        // Split the image in parts by iterating over every pixel of the image and make a flood fill operation from that
        // position
        // A 'flood fill' is an algorithm that assigns same values to neighbouring pixels recursively. 
        // Flood fill (node, target-color, replacement-color):
        //  1. If target-color is equal to replacement-color, return.
        //  2. If color of node is not equal to target-color, return.
        //  3. Set the color of node to replacement-color.
        //  4. Perform Flood-fill (one step to the south of node, target-color, replacement-color).
        //     Perform Flood-fill (one step to the north of node, target-color, replacement-color). 
        //     Perform Flood-fill (one step to the west of node, target-color, replacement-color).
        //     Perform Flood-fill (one step to the east of node, target-color, replacement-color).
        //  5. Return.
        var list = new List<SplitImage>();
        int currentColorChange = 1;
        int count = 0;
        
        var earlyOut = false;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int partiallyFilled = partsOfImage[x, y];
                if (partiallyFilled == 0) // = zero when not yet processed
                {
                    bool value = inOut[x, y];
                    earlyOut = false;
                    var fillResult = FloodFill(new Vector2Int(x, y), inOut, partsOfImage, value, currentColorChange);
                    
                    // count sums every labelled pixel; once it reaches width * height there is
                    // nothing left to fill.
                    count += fillResult.PixelsAffected;
                    // early out
                    if (count >= height * width)
                    {
                        Debug.Log($"Done at ({x},{y})!");
                        earlyOut = true;
                    }
                    
                    // Min and Max are inclusive, so a region exactly 32 pixels wide has a span of
                    // 31 and is dropped. Its pixels keep their label, so they are not filled
                    // again.
                    if (fillResult.Max.x - fillResult.Min.x < SplittedImageMin || fillResult.Max.y - fillResult.Min.y < SplittedImageMin)
                    {
                        currentColorChange++; // The discarded pixels keep their own index
                        continue;
                    }

                    // Add last result image to list
                    var splitImage = new SplitImage
                    {
                        Min = fillResult.Min,
                        Max = fillResult.Max,
                        ColorIndex = currentColorChange
                    };
                    list.Add(splitImage);
                    currentColorChange++; // Prepare for the next split image
                    if (earlyOut)
                        break;
                }
            }

            if (earlyOut)
                break;
        }
        
        sw.Stop();
        Debug.Log($"Finding {list.Count} distinct image parts took: {sw.ElapsedMilliseconds}ms");
        
        sw.Reset();
        sw.Start();
        
        // Convert number arrays to color arrays and constrain the total texture to the bounds of the polygon.
        ForEach(list, splitImage =>
        {
            // This body runs on pool threads and touches only arrays and cached values. The
            // textures are created afterwards on the calling thread.
            var offset = new Vector2Int(SplittedImagePadding, SplittedImagePadding);
            splitImage.Min -= offset;
            // Example: Min.x 10 and Max.x 50 become 8 and 52. The width is then 44 and x runs from
            // 8 to 51, so Max is exclusive from here on.
            splitImage.Max += offset;

            var partWidth = splitImage.Max.x - splitImage.Min.x;
            var partHeight = splitImage.Max.y - splitImage.Min.y;
            
            // Filled row by row, bottom first, in the order SetPixels32 expects.
            var cols = new Color32[partWidth * partHeight];
            int index = 0;
            for (int y = splitImage.Min.y ; y < splitImage.Max.y; y++)
            {
                for (int x = splitImage.Min.x; x < splitImage.Max.x; x++)
                {
                    // The padding can reach outside the texture, and those positions never belong
                    // to the part.
                    if(x >= 0 && x < width && y >= 0 && y < height)
                    {
                        bool isPixelVisible = (partsOfImage[x, y] == splitImage.ColorIndex);
                        int arrayPosition = y * width + x;
                        if (isPixelVisible)
                        {
                            cols[index] = texturePixels[arrayPosition];
                        }
                        else
                        {
                            // Get correct neighbor pixel
                            var neighbourIsCorrectPos = NeighbourIsCorrect(partsOfImage, splitImage.ColorIndex, new Vector2Int(x, y));
                            // If a neighbor pixel matching the col index is found
                            // Turn off its alpha contribution because it'll overlay the seam and cause
                            // a white border to appear

                            if (neighbourIsCorrectPos != null)
                            {
                                var col = texturePixels[neighbourIsCorrectPos.Value.y * width +
                                                     neighbourIsCorrectPos.Value.x];
                                col.a = 0;
                                cols[index] = col;
                            }
                            else
                            {
                                cols[index] = new Color32(0, 0, 0, 0); // Transparent
                            }
                        }
                    }
                    else // Outside original Texture Bounds
                    {
                        // Get correct neighbor pixel
                        var neighbourIsCorrectPos = NeighbourIsCorrect(partsOfImage, splitImage.ColorIndex, new Vector2Int(x, y));
                        // If a neighbor pixel matching the col index is found
                        // Turn off its alpha contribution because it'll overlay the seam and cause
                        // a white border to appear
                        if (neighbourIsCorrectPos != null)
                        {
                            var col = texturePixels[neighbourIsCorrectPos.Value.y * width +
                                                 neighbourIsCorrectPos.Value.x];
                            col.a = 0;
                            cols[index] = col;
                        }
                        else
                        {
                            cols[index] = new Color32(0, 0, 0, 0); // Transparent
                        }
                    }
                    
                    index++;
                }
            }
            
            splitImage.cols = cols;
            
            // Centre of the padded box in pixels, so the part's texture can be placed centred on
            // it.
            var pixelPosition = (Vector2)(splitImage.Min + splitImage.Max);
            pixelPosition *= 0.5f;
            splitImage.WorldOffset = PixelPositionToWorldPosition(pixelPosition);
        });
        
        foreach (var splitImage in list)
        {
            var partWidth = splitImage.Max.x - splitImage.Min.x;
            var partHeight = splitImage.Max.y - splitImage.Min.y;
            // Created here on the calling thread, because Texture2D cannot be built on pool
            // threads. Apply's second false keeps the pixels readable.
            splitImage.ResultTexture = new Texture2D(partWidth, partHeight, TextureFormat.RGBA32, false);
            splitImage.ResultTexture.SetPixels32(splitImage.cols);
            splitImage.ResultTexture.Apply(false, false);

            // Offsets end up relative to the renderer's position in x and y only.
            splitImage.WorldOffset -= new Vector3(this.spriteRenderer.transform.position.x, this.spriteRenderer.transform.position.y);
        }
        sw.Stop();
        Debug.Log($"Creating splitted textures took: {sw.ElapsedMilliseconds}ms");

        return list;
    }
    
    /// <summary>
    /// A second flood fill variant (less efficient)
    /// </summary>
    private FloodFillResult FloodFill2(Vector2Int pt, bool[,] inOut, int[,] parts, bool matchValue, int setValue)
    {
        // From Wikipedia - this is the simple version, with bounding box calculation.
        Stack<Vector2Int> st = new Stack<Vector2Int>();
        st.Push(pt);

        FloodFillResult res = new FloodFillResult { Min = new Vector2Int(10000, 10000), Max = new Vector2Int(-10000, -10000) };

        while (st.Count != 0)
        {
            Vector2Int p = st.Pop();
            int x = p.x;
            int y = p.y;
            for (; y >= 0 && inOut[x, y] == matchValue; y--) ;
            y++;
            bool spanLeft = false;
            bool spanRight = false;
            for (; y < texHeight - 1 && inOut[x, y] == matchValue && parts[x, y] != setValue; y++)
            {
                parts[x, y] = setValue;
                res.PixelsAffected++;
                if (x > res.Max.x)
                    res.Max.x = x;
                if (y > res.Max.y)
                    res.Max.y = y;
                if (x < res.Min.x)
                    res.Min.x = x;
                if (y < res.Min.y)
                    res.Min.y = y;

                if (!spanLeft && x > 0 && inOut[x - 1, y] == matchValue)
                {
                    st.Push(new Vector2Int(x - 1, y));
                    spanLeft = true;
                }
                else if (spanLeft)
                {
                    if (x - 1 == 0 || inOut[x - 1, y] != matchValue)
                    {
                        spanLeft = false;
                    }
                }
                if (!spanRight && x < texWidth - 1 && inOut[x + 1, y] == matchValue)
                {
                    st.Push(new Vector2Int(x + 1, y));
                    spanRight = true;
                }
                else if (spanRight && x < texWidth - 1 && inOut[x + 1, y] != matchValue)
                {
                    spanRight = false;
                }
            }
        }
        return res;
    }

    public static void ForEach<T>(System.Collections.Generic.IEnumerable<T> collection, System.Action<T> function)
    {
        // iterations starts at 1, and the caller adds its own increment after queuing, so the
        // event cannot fire while items are still being queued. An empty collection returns at
        // once.
        int iterations = 1;
        int iterationsPassed = 0;
        using var resetEvent = new System.Threading.ManualResetEvent(false);

        foreach(var item in collection)
        {
            System.Threading.Interlocked.Increment(ref iterations);
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                var data = (T)state;
                try
                {
                    function(data);
                }
                catch(Exception e)
                {
                    // A failing item is logged and still counted, so the wait always ends.
                    UnityEngine.Debug.LogException(e);
                }
                if(System.Threading.Interlocked.Increment(ref iterationsPassed) == iterations)
                    resetEvent.Set();
            }, item);
        }
        if(System.Threading.Interlocked.Increment(ref iterationsPassed) == iterations)
            resetEvent.Set();
        resetEvent.WaitOne();
    }

    /// <summary>
    /// Check if a neighbour pixel matches the same color index
    /// </summary>
    private Vector2Int? NeighbourIsCorrect(int[,] partsOfImage, int colorIndex, Vector2Int p)
    {
        // Checks the 3x3 block around p, p included, and returns the first match in x-then-y
        // order. Cells outside the texture are skipped.
        for (int testX = -1; testX < 2; testX++)
        {
            for (int testY = -1; testY < 2; testY++)
            {
                if (p.x + testX >= 0 && p.x + testX < texWidth && p.y + testY >= 0 && p.y + testY < texHeight &&
                    partsOfImage[p.x + testX, p.y + testY] == colorIndex)
                {
                    return p + new Vector2Int(testX, testY);
                }
            }
        }

        return null;
    }

    class InOutThreadData
    {
        /// <summary>
        /// Rows from StartY up to, but not including, EndY.
        /// </summary>
        public int StartY;
        public int EndY;
        public InOutThreadData(int start, int end)
        {
            StartY = start;
            EndY = end;
        }
    }

    /// <summary>
    /// Data structure used to represent a split image.
    /// </summary>
    public class SplitImage
    {
        public Texture2D ResultTexture;
        /// <summary>
        /// Inclusive pixel bounds after the fill. ProcessImage pads them, after which Max is
        /// exclusive.
        /// </summary>
        public Vector2Int Min;
        public Vector2Int Max;
        public int ColorIndex;
        /// <summary>
        /// Row-major pixels of the padded box, (Max.x - Min.x) * (Max.y - Min.y) entries.
        /// </summary>
        public Color32[] cols;
        public Vector3 WorldOffset;
    }
    
    /// <summary>
    /// The main flood fill version used
    /// </summary>
    private FloodFillResult FloodFill(Vector2Int point, bool[,] inOut, int[,] parts, bool matchValue, int setValue)
    {
        // Code taken from Wikipedia.

        FloodFillResult res = new FloodFillResult() { Min = new Vector2Int(10000, 10000), Max = new Vector2Int(-10000, -10000)  };

        int width = inOut.GetLength(0);
        int height = inOut.GetLength(1);

        if (point.y < 0 || point.y > height - 1 || point.x < 0 || point.x > width - 1)
        {
            throw new System.ArgumentException("Illegal starting position");
        }

        // An explicit stack instead of recursion, so large areas cannot overflow the call stack.
        Stack<Vector2Int> st = new Stack<Vector2Int>();
        st.Push(point);

        while (st.Count > 0)
        {
            Vector2Int p = st.Pop();

            int x = p.x;
            int y = p.y;

            // Oops little outside the array?! (should not really happen because we test it)
            if (y < 0 || y > (height - 1) || x < 0 || x > (width - 1))
                continue;

            bool value = inOut[x, y];
            int part = parts[x, y];
            // part != setValue stops a pixel being filled twice within the same fill.
            if (value == matchValue && part != setValue)
            {
                parts[x, y] = setValue;
                res.PixelsAffected++;
                if (x > res.Max.x)
                    res.Max.x = x;
                if (y > res.Max.y)
                    res.Max.y = y;
                if (x < res.Min.x)
                    res.Min.x = x;
                if (y < res.Min.y)
                    res.Min.y = y;
                st.Push(new Vector2Int(x + 1, y));
                st.Push(new Vector2Int(x - 1, y));
                st.Push(new Vector2Int(x, y + 1));
                st.Push(new Vector2Int(x, y - 1));
            }
        }
        return res;
    }
    
    private class FloodFillResult
    {
        public Vector2Int Min;
        public Vector2Int Max;
        public int PixelsAffected;
    }
    
    private Vector2 PixelPositionToWorldPosition(Vector2 pixelPosition)
    {
        var x = pixelPosition.x;
        var y = pixelPosition.y;
        // Converts pixels to local units centred on the texture, which assumes the sprite's pivot
        // is at its centre. Example: a 256 px texture at 100 ppu maps pixel 128 to 0.
        var v4 = new Vector4(x / ppu - 0.5f * texWidth / ppu, y / ppu - 0.5f * texHeight / ppu, 0f, 1);
        var world = localToWorld * v4;
        // The Vector4 result converts to Vector2, keeping only x and y.
        return world;
    }
}
