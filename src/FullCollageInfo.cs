using System;
using System.Collections.Generic;

/// <summary>
/// The whole collage as saved: its images in draw order and the active filter.
/// </summary>
[Serializable]
public class FullCollageInfo
{
    public List<CollageImageInfo> Infos = new List<CollageImageInfo>();
    public int ActiveFilter;
    public bool TexturesStoredInMemory;
}
