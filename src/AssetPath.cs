/// <summary>
/// Where a preloaded asset is read from.
/// </summary>
public enum AssetPath
{
    Resources,
    StreamingAssets,
}
