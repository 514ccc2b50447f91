using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Closed polygon: ContainsPoint joins the last point back to the first.
/// </summary>
public class LorlaroPolygon
{
    public List<Vector2> Points;
    public List<Vector2> NormalizedPoints;

    private float minX;
    private float minY;
    private float maxX;
    private float maxY;
    private float width;
    private float height;
    private float ratio;

    public LorlaroPolygon(List<Vector2> points)
    {
        // A polygon needs at least three points; fewer throws before any bounds are computed.
        if (points.Count < 3)
        {
            throw new ArgumentException();
        }

        this.Points = points;
        // Bounds must come first, because normalization reads minX, minY, width and ratio.
        DetermineBounds();
        DetermineNormalizedPoints();
    }

    /// <summary>
    /// Create a normalized list of points to simplify the flood fill
    /// </summary>
    private void DetermineNormalizedPoints()
    {
        NormalizedPoints = new List<Vector2>();
        foreach (var point in Points)
        {
            var normalized = point;
            normalized.x = (normalized.x - minX) / width;
            // height / ratio equals width, so both axes are divided by the width and the aspect is
            // kept. Example: width 4 and height 2 give ratio 0.5, so y is divided by 4 and spans 0
            // to 0.5.
            normalized.y = (normalized.y - minY) / (height / ratio);
            NormalizedPoints.Add(normalized);
        }
    }

    /// <summary>
    /// Get the bounds of the polygon so we can normalize the values
    /// </summary>
    private void DetermineBounds()
    {
        maxX = maxY = float.MinValue;
        minX = minY = float.MaxValue;
        foreach (var point in Points)
        {
            if (point.x < minX)
            {
                minX = point.x;
            }

            if (point.y < minY)
            {
                minY = point.y;
            }

            if (point.x > maxX)
            {
                maxX = point.x;
            }

            if (point.y > maxY)
            {
                maxY = point.y;
            }
        }

        width = maxX - minX;
        height = maxY - minY;
        ratio = height / width;
    }

    /// <summary>
    /// Check if a point is inside the polygon (not normalized points)
    /// </summary>
    public bool IsInsideNonNormalized(Vector2 p)
    {
        //Quick test
        if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY)
        {
            return false;
        }

        // Points on the edge of the box pass the quick reject and go on to the full crossing test.
        return IsInside(Points, p);
    }

    /// <summary>
    /// Check if a point is inside the polygon
    /// </summary>
    private static bool IsInside(List<Vector2> points, Vector2 p)
    {
        return MathHelper.ContainsPoint(points, p);
    }
}
