// Stand-in for the ad service: a request is logged and no ad is shown.
using UnityEngine;

public enum AdType { Interstitial_Video, Chapter5Forward }

public class AdsManager
{
    public static readonly AdsManager Instance = new AdsManager();

    public void ShowAds(AdType type) { Debug.Log("AdsManager.ShowAds " + type); }
}
