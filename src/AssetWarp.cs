/// <summary>
/// How a preloaded texture wraps.
/// </summary>
public enum AssetWarp
{
    Repeat,
    Clamp,
}
