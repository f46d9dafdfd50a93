/// <summary>
/// What a preloaded asset is; Sprites is a sprite sheet.
/// </summary>
public enum AssetType
{
    Texture2D,
    Sprite,
    Sprites,
}
