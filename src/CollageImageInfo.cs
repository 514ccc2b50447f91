using System;
using UnityEngine;

/// <summary>
/// One image as saved: where its texture is and how it is placed.
/// </summary>
[Serializable]
public class CollageImageInfo
{
    public string TexturePath;
    public float PixelsPerUnit;
    public Vector3 Position;
    public Vector3 Rotation;
    public Vector3 Scale;
    public Vector3 TargetScale;
    public string UniqueId;
    public bool HasBoxCollider;

    public static CollageImageInfo GetFromCollageImage(CollageImage img)
    {
        return new CollageImageInfo()
        {
            TexturePath = img.TexturePath,
            PixelsPerUnit = img.SpriteRenderer.sprite.pixelsPerUnit,
            Position = img.transform.position,
            Rotation = img.transform.localEulerAngles,
            Scale = img.transform.localScale,
            TargetScale = img.TargetScale,
            UniqueId = img.UniqueId,
            HasBoxCollider = img.Collider is BoxCollider2D
        };
    }

    public void SetToCollageImage(CollageImage img)
    {
        img.transform.position = Position;
        img.transform.localEulerAngles = Rotation;
        img.transform.localScale = Scale;
        img.TargetScale = TargetScale;
        img.UniqueId = UniqueId;
        if (HasBoxCollider)
        {
            img.TurnPolygonColliderIntoBoxCollider();
        }
    }
}
