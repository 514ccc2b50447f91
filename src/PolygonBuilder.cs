/*
 * Collects the world-space corners of a cut outline, draws them with a white line renderer and a
 * black copy shifted by Offset, and turns the corners into a LorlaroPolygon. Awake reads
 * PrefabManager.instance, so that instance must already be set. Points and LinePoints are parallel
 * lists: Update indexes LinePoints by Points.Count, so new corners must go through AddPoint, which
 * adds to both.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PolygonBuilder : MonoBehaviour
{
    public List<Vector3> Points = new List<Vector3>();
    private List<Vector3> LinePoints = new List<Vector3>();
    private LineRenderer lineRenderer;
    private LineRenderer lineRenderer2;
    private float timer;
    
    public Vector3 Offset = new Vector3(0.03f, -0.03f, 1f);

    private void Awake()
    {
        lineRenderer = Instantiate(PrefabManager.instance.CutLinePrefabWhite);
        lineRenderer.gameObject.SetActive(false);
        lineRenderer.transform.localScale = Vector3.one * 0.25f;
        
        lineRenderer2 = Instantiate(PrefabManager.instance.CutLinePrefabBlack);
        lineRenderer2.gameObject.SetActive(false);
        lineRenderer2.startColor = lineRenderer2.endColor = Color.black;
        lineRenderer2.transform.localScale = Vector3.one * 0.25f;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        lineRenderer.positionCount = lineRenderer2.positionCount = Points.Count;
        for (int i = 0; i < Points.Count; i++)
        {
            // Eases each drawn corner toward its target; at 60 fps the factor is 0.5, so each
            // frame closes half the remaining gap.
            LinePoints[i] = Vector3.Lerp(LinePoints[i], Points[i], 30 * Time.deltaTime);
            lineRenderer.SetPosition(i, LinePoints[i]);
            lineRenderer2.SetPosition(i, LinePoints[i] + Offset);
        }

        // Scrolls the texture left by 0.3 units per second; the offset is written to the shared
        // materials, so it applies to every renderer using them.
        var off = lineRenderer.sharedMaterial.mainTextureOffset;
        off.x -= Time.deltaTime * 0.3f;
        lineRenderer2.sharedMaterial.mainTextureOffset = lineRenderer.sharedMaterial.mainTextureOffset = off;

        // Pulses the white line's scale between 0.47 and 0.53, with a period of about 1.26
        // seconds, replacing the scale set in Awake.
        lineRenderer.transform.localScale = Vector3.one * (0.5f + Mathf.Sin(timer * 5f) * 0.03f);
    }

    /// <summary>
    /// Check if adding a new point to the polygon causes an intersection
    /// </summary>
    public bool CausesIntersection(Vector2 pos)
    {
        // Checks the new segment from the last corner to pos against every earlier segment except
        // the adjacent one, which shares its start point. With 4 corners, P0P1 and P1P2 are tested
        // and P2P3 is skipped; with fewer than 3 corners nothing is tested.
        for (int i = 0; i < Points.Count - 2; i++)
        {
            if (MathHelper.LineSegmentIntersect(Points[i], Points[i + 1], Points[Points.Count - 1], pos))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Add a point to the polygon
    /// </summary>
    public void AddPoint(Vector3 worldPos)
    {
        if (Points.Count == 0)
        {
            LinePoints.Add(worldPos);
            lineRenderer.transform.position = worldPos;
        }
        else
        {
            // A new corner is first drawn at the previous corner, so the new segment grows outward
            // from there.
            LinePoints.Add(Points[Points.Count - 1]);
        }
        lineRenderer.gameObject.SetActive(true);
        lineRenderer2.gameObject.SetActive(true);
        Points.Add(worldPos);
        
        SoundManager.inst.PlaySound(SoundManager.inst.ScissorSounds);
    }
    
    public void DestroyOutline()
    {
        Destroy(lineRenderer.gameObject);
        Destroy(lineRenderer2.gameObject);
    }

    public LorlaroPolygon CreatePolygon()
    {
        // Drops z; LorlaroPolygon throws ArgumentException when fewer than 3 points exist.
        return new LorlaroPolygon(Points.Select(v => new Vector2(v.x, v.y)).ToList());
    }

    /// <summary>
    /// Show the polygon's outline
    /// </summary>
    public void SetActive()
    {
        // Only the white outline is shown; the black copy keeps its current state.
        lineRenderer.gameObject.SetActive(true);
    }
}
