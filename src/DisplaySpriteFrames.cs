using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one of its sprites, the one at displayIndex, on the Image or SpriteRenderer beside it.
/// </summary>
public class DisplaySpriteFrames : MonoBehaviour
{
    public Sprite[] frames = new Sprite[0];
    [SerializeField] int m_DisplayIndex;

    public int displayIndex
    {
        get { return m_DisplayIndex; }
        set
        {
            m_DisplayIndex = value;
            Sprite sprite = value >= 0 && value < frames.Length ? frames[value] : null;
            Image image = GetComponent<Image>();
            if (image != null)
            {
                image.sprite = sprite;
            }
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.sprite = sprite;
            }
        }
    }
}
