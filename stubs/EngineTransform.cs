// Stand-in for the Unity engine: transforms. Turns are about z only (the app is 2D); UI objects sit
// on an overlay canvas, so their world space is screen pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        Vector3 euler;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 localEulerAngles
        {
            get { return new Vector3(Mathf.Repeat(euler.x, 360f), Mathf.Repeat(euler.y, 360f), Mathf.Repeat(euler.z, 360f)); }
            set { euler = value; }
        }

        Matrix4x4 LocalMatrix { get { return Matrix4x4.TRS(localPosition, euler.z, localScale); } }

        public Matrix4x4 localToWorldMatrix
        {
            get { return parentTransform == null ? LocalMatrix : parentTransform.localToWorldMatrix * LocalMatrix; }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        /// <summary>Keeps the world position by default, as the engine does.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) translation = Matrix4x4.TRS(Vector3.zero, euler.z, Vector3.one).MultiplyPoint3x4(translation);
            localPosition += translation;
        }

        /// <summary>Turns by angle degrees about axis; only the axis' z part counts in 2D.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            euler.z += axis.z * angle;
        }

        internal virtual void CopyLocal(Transform source)
        {
            localPosition = source.localPosition;
            localScale = source.localScale;
            euler = source.euler;
        }
    }

    /// <summary>A UI transform: position is its centre in screen pixels, sizeDelta its size.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in screen pixels.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 c = position;
            float hw = sizeDelta.x * 0.5f;
            float hh = sizeDelta.y * 0.5f;
            corners[0] = new Vector3(c.x - hw, c.y - hh, c.z);
            corners[1] = new Vector3(c.x - hw, c.y + hh, c.z);
            corners[2] = new Vector3(c.x + hw, c.y + hh, c.z);
            corners[3] = new Vector3(c.x + hw, c.y - hh, c.z);
        }

        internal override void CopyLocal(Transform source)
        {
            base.CopyLocal(source);
            if (source is RectTransform rect) sizeDelta = rect.sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) world space is screen space.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : cam.WorldToScreenPoint(worldPoint);
        }
    }
}
