/*
 * Shows the sprite held by the tweezers. AddItem displays a sprite at native size and opaque
 * white; ClearItem clears the sprite and makes the image transparent, and Start clears it so it
 * begins empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweezerLogic : MonoBehaviour
{
    public Image tweezerItemImage;

    private void Start()
    {
        ClearItem();
    }

    public void AddItem(Sprite spr)
    {
        tweezerItemImage.sprite = spr;
        tweezerItemImage.SetNativeSize();
        tweezerItemImage.color = Color.white;
    }

    public void ClearItem()
    {
        tweezerItemImage.sprite = null;
        tweezerItemImage.color = Color.clear;
    }
}
