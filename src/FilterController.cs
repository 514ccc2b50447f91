using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the main camera and applies the current filter's material to what it shows. Index 0 is
/// no filter.
/// </summary>
public class FilterController : MonoBehaviour
{
    public static FilterController instance;

    public List<Material> FilterMaterials;
    public int FilterMaterialIndex;

    void Awake()
    {
        instance = this;
    }

    public void GoToNextFilter()
    {
        SetFilterIndex((FilterMaterialIndex + 1) % FilterMaterials.Count);
    }

    public void SetFilterIndex(int index)
    {
        FilterMaterialIndex = index;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Material material = FilterMaterials[FilterMaterialIndex];
        if (material == null)
        {
            Graphics.Blit(source, destination);
        }
        else
        {
            Graphics.Blit(source, destination, material);
        }
    }
}
