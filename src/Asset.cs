using System;
using UnityEngine;

/// <summary>
/// One entry of a page's preload list.
/// </summary>
[Serializable]
public class Asset
{
    public string path;
    public AssetPath folder;
    public AssetType type;
    public bool cache;
    public bool readable;
    public AssetWarp warpMode;
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public SpriteMeshType meshType;
}
