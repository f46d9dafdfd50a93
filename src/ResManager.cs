using UnityEngine;

/// <summary>
/// Where the streaming assets are read from, as a URL prefix for WWW.
/// </summary>
public class ResManager
{
    public static string streamingAssetPath
    {
        get { return "file://" + Application.streamingAssetsPath + "/"; }
    }
}
