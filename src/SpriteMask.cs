using UnityEngine;

/// <summary>
/// A mask over a sprite: maskSize is the rectangle of it that shows.
/// </summary>
public class SpriteMask : MonoBehaviour
{
    public Rect maskSize;
}
