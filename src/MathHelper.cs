using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MathHelper
{
    /// <summary>
    /// Check if a point is inside the given polygon
    /// </summary>
    public static bool ContainsPoint(List<Vector2> polyPoints, Vector2 p)
    {
        // j trails i by one and starts at the last point, so the closing edge from last to first
        // is tested too.
        int j = polyPoints.Count - 1;
        bool inside = false;
        for (int i = 0; i < polyPoints.Count; j = i++)
        {
            // Even-odd rule: each edge crossed by a ray from p toward +x flips inside. The
            // half-open y test counts a shared vertex once and rejects horizontal edges, so the
            // division never sees a zero denominator.
            if (((polyPoints[i].y <= p.y && p.y < polyPoints[j].y) ||
                (polyPoints[j].y <= p.y && p.y < polyPoints[i].y)) &&
                (p.x < (polyPoints[j].x - polyPoints[i].x) * (p.y - polyPoints[i].y) / (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x))
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Given three collinear points p, q, r, the function checks if point q lies on line segment 'pr'
    /// </summary>
    public static bool OnSegment(Vector2 p, Vector2 q, Vector2 r)
    {
        // This is only a bounding-box test, so it holds only for points already known to be
        // collinear.
        if (q.x <= Mathf.Max(p.x, r.x) && q.x >= Mathf.Min(p.x, r.x) &&
            q.y <= Mathf.Max(p.y, r.y) && q.y >= Mathf.Min(p.y, r.y))
            return true;

        return false;
    }

    /// <summary>
    /// Check if two line segments intersect
    /// Source: https://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/
    /// </summary>
    public static bool LineSegmentIntersect(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
    {
        int o1 = Orientation(p1, q1, p2);
        int o2 = Orientation(p1, q1, q2);
        int o3 = Orientation(p2, q2, p1);
        int o4 = Orientation(p2, q2, q1);

        // General case
        if (o1 != o2 && o3 != o4)
            return true;

        // Special Cases
        // p1, q1 and p2 are collinear and p2 lies on segment p1q1
        if (o1 == 0 && OnSegment(p1, p2, q1)) return true;

        // p1, q1 and q2 are collinear and q2 lies on segment p1q1
        if (o2 == 0 && OnSegment(p1, q2, q1)) return true;

        // p2, q2 and p1 are collinear and p1 lies on segment p2q2
        if (o3 == 0 && OnSegment(p2, p1, q2)) return true;

        // p2, q2 and q1 are collinear and q1 lies on segment p2q2
        if (o4 == 0 && OnSegment(p2, q1, q2)) return true;

        return false; // Doesn't intersect
    }

    /// <summary>
    /// To find orientation of ordered triplet (p, q, r).
    /// The function returns following values
    /// 0 --> p, q and r are collinear
    /// 1 --> Clockwise
    /// 2 --> Counterclockwise
    /// </summary>
    public static int Orientation(Vector2 p, Vector2 q, Vector2 r)
    {
        // Sign of the cross product of pq and qr. Example: p(0,0), q(1,0), r(1,1) gives 0*0 - 1*1
        // = -1, so the result is 2. Because of the exact comparison with 0, nearly collinear
        // points get 1 or 2.
        float val = (q.y - p.y) * (r.x - q.x) -
               (q.x - p.x) * (r.y - q.y);

        if (val == 0)
            return 0; // collinear
        return (val > 0) ? 1 : 2; // clock or counterclock wise
    }

    /// <summary>
    /// Get the angle between two points
    /// </summary>
    public static float Angle(Vector2 pos1, Vector2 pos2)
    {
        var p1 = pos2 - pos1;
        var p2 = new Vector2(1, 0);
        var angle = Vector2.Angle(p1, p2);
        // Result is in [0, 360), measured from +x. Vector2.Angle is unsigned (0 to 180). cross.z
        // equals -p1.y, so a direction below the x axis is mirrored. Example: (0,-1) gives 90,
        // which becomes 270.
        var cross = Vector3.Cross(p1, p2);
        if (cross.z > 0f)
        {
            angle = 360f - angle;
        }

        return angle;
    }
}
