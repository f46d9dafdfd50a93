/*
 * Preloads the assets a page lists into static dictionaries shared by all pages, then calls the
 * overridable PreLoadComplete once. Start first empties the per-page "loaded" dictionaries and
 * then starts one coroutine per asset. Each coroutine reads from Resources with LoadAsync or
 * LoadAll, or from StreamingAssets through WWW, and increments the instance counter loadIndex.
 * Subclasses override PreLoadComplete and read the dictionaries by asset path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every page: on start it loads the page's preLoadTextures into the shared dictionaries
/// (the "loaded" ones belong to this page and are emptied when another page starts, the "cached"
/// ones are kept), then calls PreLoadComplete.
/// </summary>
public class BasePageManager : MonoBehaviour
{
    /// <summary>
    /// These are static, so their contents outlive scene loads and every page sees the same
    /// entries.
    /// </summary>
    public static Dictionary<string, object> sharedData = new Dictionary<string, object>();
    /// <summary>
    /// The key is the asset path, or "path/spriteName" for each sprite of a Sprites sheet.
    /// </summary>
    public static Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
    public static Dictionary<string, Sprite> cachedSprite = new Dictionary<string, Sprite>();
    public static Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
    public static Dictionary<string, Texture2D> cachedTexture2D = new Dictionary<string, Texture2D>();

    public Asset[] preLoadTextures;

    /// <summary>
    /// This counts the coroutines that have finished. It is never reset, so the list is loaded once
    /// per component.
    /// </summary>
    int loadIndex;

    protected virtual void Start()
    {
        // Entries of the previous page are dropped here, before anything is loaded. The cached
        // dictionaries are left alone, so cached assets carry across pages.
        loadedSprite.Clear();
        loadedTexture2D.Clear();
        preload();
    }

    protected virtual void PreLoadComplete()
    {
    }

    void preload()
    {
        // A null or empty list completes synchronously inside Start.
        if (preLoadTextures != null && preLoadTextures.Length > 0)
        {
            foreach (Asset asset in preLoadTextures)
            {
                // The coroutines run side by side and may finish in any order. One that yields
                // nothing, such as an already cached Resources asset, runs to its end inside
                // StartCoroutine, so if every asset is already present PreLoadComplete runs during
                // Start.
                StartCoroutine(LoadAssetx(asset));
            }
        }
        else
        {
            PreLoadComplete();
        }
    }

    /// <summary>
    /// Loads one asset into the cached or loaded dictionaries, depending on asset.cache. Every path
    /// increments loadIndex, and the coroutine that brings loadIndex up to the asset count calls
    /// PreLoadComplete.
    /// </summary>
    IEnumerator LoadAssetx(Asset asset) {
        if (asset.folder == AssetPath.Resources)
        {
            switch (asset.type)
            {
                case AssetType.Texture2D:
                    if (asset.cache)
                    {
                        // An asset already present is not loaded again, but it still increments
                        // loadIndex below.
                        if (!cachedTexture2D.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);
                            yield return rr;
                            // Once the yield returns the request is done. A missing asset stores
                            // null, because rr.asset as Texture2D is null.
                            if (rr.isDone)
                            {
                                cachedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    }
                    else
                    {
                        if (!loadedTexture2D.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);
                            yield return rr;
                            if (rr.isDone)
                            {
                                loadedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    }
                    break;
                case AssetType.Sprite:
                    if (asset.cache)
                    {
                        if (!cachedSprite.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);
                            yield return rr;
                            if (rr.isDone)
                            {
                                cachedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    }
                    else
                    {
                        if (!loadedSprite.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);
                            yield return rr;
                            if (rr.isDone)
                            {
                                loadedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    }
                    break;
                // The sheet is loaded synchronously. Each sprite is stored under "path/name", so
                // sheet "UI/icons" with sprite "star" becomes "UI/icons/star", and the sheet's
                // texture, taken from its first sprite, goes under the path itself.
                case AssetType.Sprites:
                    if (asset.cache)
                    {
                        // For a sheet, the texture entry serves as the already-loaded marker.
                        if (!cachedTexture2D.ContainsKey(asset.path))
                        {
                            Sprite[] sps = Resources.LoadAll<Sprite>(asset.path);
                            for (int i = 0; i < sps.Length; i++)
                            {
                                cachedSprite[asset.path + "/" + sps[i].name] = sps[i];
                            }
                            cachedTexture2D[asset.path] = sps[0].texture;
                        }
                    }
                    else
                    {
                        if (!loadedTexture2D.ContainsKey(asset.path))
                        {
                            Sprite[] sps = Resources.LoadAll<Sprite>(asset.path);
                            for (int i = 0; i < sps.Length; i++)
                            {
                                loadedSprite[asset.path + "/" + sps[i].name] = sps[i];
                            }
                            loadedTexture2D[asset.path] = sps[0].texture;
                        }
                    }
                    break;
            }
            // The counter increments whether the asset was loaded, skipped or came back null.
            loadIndex++;
        }
        else {
            // check turns false when the Texture2D or Sprite is already in the dictionary this
            // asset targets, and then no download is made.
            bool check = true;
            if (asset.cache)
            {
                if (asset.type == AssetType.Texture2D)
                {
                    if (cachedTexture2D.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite)
                {
                    if (cachedSprite.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
            }
            else
            {
                if (asset.type == AssetType.Texture2D)
                {
                    if (loadedTexture2D.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite)
                {
                    if (loadedSprite.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
            }
            if (check)
            {
                WWW www = new WWW(ResManager.streamingAssetPath + asset.path);
                // Yielding on the WWW resumes the coroutine when the download has finished or
                // failed.
                yield return www;
                if (www.error == null || www.error.Length == 0)
                {
                    switch (asset.type)
                    {
                        case AssetType.Texture2D:
                        case AssetType.Sprite:
                            Texture2D texture = null;
                            // texture gives a copy that scripts can read, and textureNonReadable
                            // one that they cannot.
                            if (asset.readable)
                            {
                                texture = www.texture;
                            }
                            else
                            {
                                texture = www.textureNonReadable;
                            }
                            texture.wrapMode = asset.warpMode == AssetWarp.Clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
                            texture.filterMode = FilterMode.Bilinear;
                            if (asset.cache)
                            {
                                cachedTexture2D[asset.path] = texture;
                            }
                            else
                            {
                                loadedTexture2D[asset.path] = texture;
                            }
                            // A Sprite asset keeps its texture under the same path and also gets a
                            // sprite covering the whole texture at 100 pixels per unit, so a
                            // 1024×768 image spans 10.24×7.68 world units.
                            if (asset.type == AssetType.Sprite)
                            {
                                Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), asset.pivot, 100, 0, asset.meshType);
                                if (asset.cache)
                                {
                                    cachedSprite[asset.path] = sp;
                                }
                                else
                                {
                                    loadedSprite[asset.path] = sp;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // A failed download is only printed. The asset is not stored but is still
                    // counted below, so the page still completes.
                    print(www.error);
                }
                www.Dispose();
            }
            loadIndex++;
        }
        Debug.Log("loadIndex: " + loadIndex + "   Length: " + preLoadTextures.Length);
        // This only matches once every asset's coroutine has reached this point, so the last one
        // to finish triggers PreLoadComplete.
        if (loadIndex == preLoadTextures.Length)
        {
            Debug.Log("Complete1");
            PreLoadComplete();
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
    }
}
