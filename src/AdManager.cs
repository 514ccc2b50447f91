using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour
{
    public static AdManager instance;

    public string RewardedPlacementId = "rewardedVideo";

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shows a rewarded video and hands on its result.
    /// </summary>
    public void ShowVideoAd(Action<ShowResult> callback)
    {
        Advertisement.Show(RewardedPlacementId, new ShowOptions { resultCallback = callback });
    }
}
