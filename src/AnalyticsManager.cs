using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager instance;

    void Awake()
    {
        instance = this;
    }

    public void ImageClearedEvent()
    {
        Analytics.CustomEvent("imageCleared");
    }

    public void ImageExportEvent()
    {
        Analytics.CustomEvent("imageExported");
    }
}
