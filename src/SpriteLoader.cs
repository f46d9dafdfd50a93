using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads an image file as a sprite covering the whole picture.
/// </summary>
public class SpriteLoader
{
    public enum ResourceType
    {
        StreamingAssets,
    }

    /// <summary>
    /// Calls onLoaded with the sprite; when the file cannot be read it logs and does not call back.
    /// </summary>
    public static IEnumerator LoadTexture(ResourceType type, string path, Action<Sprite> onLoaded)
    {
        WWW www = new WWW(ResManager.streamingAssetPath + path);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("SpriteLoader: " + path + ": " + www.error);
            yield break;
        }
        Texture2D texture = www.texture;
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = path;
        onLoaded(sprite);
    }
}
