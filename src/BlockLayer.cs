/*
 * Puts a transparent full-screen Image on its own canvas, sorted at 1000 above other canvases, so
 * it swallows pointer input. The static s_Current makes Show a no-op while a layer exists. Remove
 * destroys that layer either at once or after a delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen layer above everything that swallows pointer input. Only one is up at a time.
/// </summary>
public class BlockLayer : MonoBehaviour
{
    static BlockLayer s_Current;

    public static void Show(string layerName = "BlockLayer")
    {
        if (s_Current != null)
        {
            return;
        }
        var go = new GameObject(layerName, typeof(RectTransform));
        go.AddComponent<Canvas>().sortingOrder = 1000;
        Image image = go.AddComponent<Image>();
        // At 100000 by 100000 units the image covers any screen.
        image.rectTransform.sizeDelta = new Vector2(100000, 100000);
        image.color = Color.clear;
        s_Current = go.AddComponent<BlockLayer>();
    }

    public static void Remove(float delay = 0)
    {
        if (s_Current == null)
        {
            return;
        }
        BlockLayer layer = s_Current;
        if (delay <= 0)
        {
            s_Current = null;
            Destroy(layer.gameObject);
        }
        else
        {
            // During the delay the layer is still current, so Show keeps doing nothing until it is
            // gone.
            layer.StartCoroutine(layer.RemoveAfter(delay));
        }
    }

    IEnumerator RemoveAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        // s_Current is cleared only if it still points at this layer.
        if (s_Current == this)
        {
            s_Current = null;
        }
        Destroy(gameObject);
    }
}
