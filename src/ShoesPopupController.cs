/*
 * Runs a shoe-decorating popup with four tool bars: freehand pen drawing onto a render-texture
 * painter, a pattern sprite, a material tint and draggable stickers. ShowSecondBar swaps which bar
 * sits in secondContent, and that choice gates the rest. Update paints only while the pen bar is
 * the child, and sticker colliders are switched off then so drags don't compete with the pen. Icon
 * buttons pass their GameObject, and its name suffix or its sibling index selects the colour,
 * pattern or tint. ClearAll resets tint, pattern, canvas and stickers after a confirmation, and
 * OnClose passes the popup to the game view controller to refresh its shoes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class ShoesPopupController : BasePopUp
{
    /// <summary>
    /// Holds one tint preset; ChangeBgColor writes the three values straight into the shoe
    /// material's _Hue, _Saturation and _Value properties.
    /// </summary>
    public class HSV
    {
        public float h, s, v;
        public HSV(float _h, float _s, float _v)
        {
            h = _h;
            s = _s;
            v = _v;
        }
    }

    [Space]
    public Transform stickerContainer;
    public Transform shoes;
    public RectTransform secondContent, pencilIcons, patternIcons, colorIcons, stickerIcons;
    public RenderTexturePainter shoesPaint;
    public SpriteRenderer pattern;
    public RectTransform handTip;
    public Material shoesMat;

    /// <summary>
    /// Indexed by the numeric suffix of a pen button's name minus one, so a button ending in _1
    /// picks the first entry; the 15 entries cover suffixes 1 to 15.
    /// </summary>
    Color32[] penColors = new []
    {
        new Color32(255, 117, 3, 255),
        new Color32(255, 179, 3, 255),
        new Color32(255, 237, 3, 255),
        new Color32(255, 255, 255, 255),

        new Color32(146, 65, 0, 255),

        new Color32(0, 196, 0, 255),
        new Color32(0, 196, 137, 255),
        new Color32(0, 196, 191, 255),
        new Color32(0, 152, 196, 255),
        new Color32(0, 96, 196, 255),
        new Color32(9, 0, 202, 255),
        new Color32(83, 0, 202, 255),

        new Color32(198, 19, 216, 255),
        new Color32(239, 2, 103, 255),
        new Color32(72, 72, 72, 255)
    };

    Color32[] dibanColors = new Color32[]
    {
        new Color32(242, 238, 156, 255),
        new Color32(242, 224, 166, 255),
        new Color32(242, 205, 166, 255),
        new Color32(245, 163, 138, 255),
        new Color32(250, 150, 155, 255),
        new Color32(253, 150, 212, 255),

        new Color32(216, 150, 242, 255),
        new Color32(164, 150, 242, 255),
        new Color32(136, 168, 233, 255),
        new Color32(134, 219, 251, 255),
        new Color32(143, 255, 251, 255),
        new Color32(143, 255, 202, 255),
        new Color32(147, 255, 134, 255),
        new Color32(148, 80, 55, 255),
        new Color32(238, 238, 238, 255)
    };

    /// <summary>
    /// Indexed by the tint button's position among its siblings; entry 14, the last, is the default
    /// applied in Start and by ClearAll.
    /// </summary>
    HSV[] _hsvs = new HSV[]
    {
         new HSV(80, 0.9f, 1),
         new HSV(64, 0.9f, 1),
         new HSV(46, 1.27f, 1.2f),
         new HSV(22, 1.07f, 1.2f),
         new HSV(19, 1.07f, 1.26f),
         new HSV(0, 0.94f, 1.26f),
         new HSV(312, 1.07f, 1.1f),
         new HSV(275, 1.07f, 1.1f),
         new HSV(256, 1.07f, 1.1f),
         new HSV(235, 1.07f, 1.1f),
         new HSV(214, 1.07f, 1.1f),
         new HSV(193, 1.07f, 1.1f),
         new HSV(153, 1.07f, 1.1f),
         new HSV(53, 1.41f, 0.82f),
         new HSV(0, 0, 1.18f)
    };

    /// <summary>
    /// Hides all four bars, so none shows until ShowSecondBar parents one into secondContent.
    /// </summary>
    private void Awake()
    {
        pencilIcons.gameObject.SetActive(false);
        patternIcons.gameObject.SetActive(false);
        colorIcons.gameObject.SetActive(false);
        stickerIcons.gameObject.SetActive(false);
    }

    protected override void OnUnlockContents()
    {
        UnlockToolIcons(pencilIcons);
        UnlockToolIcons(patternIcons);
        UnlockToolIcons(colorIcons);
        UnlockToolIcons(stickerIcons);
    }

    protected override IEnumerator Start()
    {
        // checkViewLoaded is assigned and the default tint 14 applied before handing off to the
        // base Start coroutine.
        checkViewLoaded = MakeupPageManager.Instance.gameViewController;
        ChangeBgColor(14);
        return base.Start();
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Resets GamePageManager's random-sound count on entry; OnClose does the same on exit.
        GamePageManager.gamePageInstance.ResetSoundRandCount();
    }

    protected override void OnShow()
    {
        base.OnShow();
        // The pen bar is shown first, which also starts the hand hint.
        ShowSecondBar(pencilIcons);
    }

    /// <summary>
    /// Only one bar lives in secondContent at a time. The previous child is parked back under the
    /// popup, then this bar is parented in and secondContent is resized to its width. The bar then
    /// slides from 30% of its width to x=0 over one second, after a 0.1 s delay; a 400-wide bar
    /// starts at x=120.
    /// </summary>
    public void ShowSecondBar(RectTransform bar)
    {
        ClearSecondBarContent();

        bar.gameObject.SetActive(true);
        bar.SetParent(secondContent);
        bar.localScale = Vector3.one;
        bar.anchoredPosition = new Vector2(bar.sizeDelta.x * 0.3f, 0);
        secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
        secondContent.anchoredPosition = new Vector2(0, 0);
        // Killing running tweens first stops a half-finished slide from an earlier call from
        // fighting the new one.
        bar.DOKill();
        bar.DOAnchorPosX(0, 1.0f).SetDelay(0.1f).SetEase(Ease.OutBack);

        // With the pen bar showing, sticker colliders are switched off so pen strokes don't grab
        // stickers; any other bar turns them back on.
        if (bar == pencilIcons)
        {
            foreach (var item in stickerContainer.GetComponentsInChildren<Collider2D>(true))
            {
                item.enabled = false;
            }

            if (handTip)
            {
                handTip.gameObject.SetActive(true);
                // The hint moves by (50,50) in four loops of 0.85 s each, then destroys itself.
                // Leaving the pen bar destroys it early, and the handTip checks rely on Unity's
                // destroyed-object null test so later calls skip it.
                handTip.DOAnchorPos(handTip.anchoredPosition + new Vector2(50, 50), 0.85f).SetLoops(4).OnComplete(() =>
                {
                    Destroy(handTip.gameObject);
                });
            }
        }
        else
        {
            foreach (var item in stickerContainer.GetComponentsInChildren<Collider2D>(true))
            {
                item.enabled = true;
            }

            if (handTip)
                Destroy(handTip.gameObject);
        }
    }

    /// <summary>
    /// Moves only the first child out, placing it off-screen at (2000,2000) and inactive under the
    /// popup so it can be reused instead of destroyed.
    /// </summary>
    void ClearSecondBarContent()
    {
        if (secondContent.childCount > 0)
        {
            var temp = secondContent.GetChild(0) as RectTransform;
            temp.SetParent(transform);
            temp.anchoredPosition = new Vector2(2000, 2000);
            temp.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Painting runs only when no IAP popup is open and the pen bar is showing. While the
        // button is held, a point over any UI-layer 2D collider draws at the screen position;
        // leaving that area ends the stroke, so the line doesn't bridge the gap when the pointer
        // returns.
        if (IapPopUp.Instance == null && secondContent.childCount > 0 && secondContent.GetChild(0) == pencilIcons)
        {
            if (Input.GetMouseButton(0))
            {
                var allHits = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), (1 << LayerMask.NameToLayer("UI")));

                if (allHits == null || allHits.Length == 0)
                {
                    shoesPaint.EndDraw();
                }
                else
                {
                    shoesPaint.Drawing(Input.mousePosition);
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // GetMouseButton is false on the release frame, so this branch closes the stroke.
                shoesPaint.EndDraw();
            }
        }
    }

    public void ChangePenColor(GameObject go)
    {
        // The suffix after the last underscore picks the pen: "-1" switches to the colourful line
        // mode, and any other number N uses penColors[N-1]. A non-numeric suffix makes int.Parse
        // throw.
        var colorIndex = go.name.Substring(go.name.LastIndexOf("_") + 1);

        if (colorIndex == "-1") // 彩虹
        {
            shoesPaint.paintType = RenderTexturePainter.PaintType.DrawColorfulLine;
        }
        else
        {
            shoesPaint.paintType = RenderTexturePainter.PaintType.DrawLine;
            shoesPaint.penColor = penColors[int.Parse(colorIndex) - 1];
        }


        // Sets a pool of three voice lines and plays a random one as praise; patterns and stickers
        // use the same pool.
        GamePageManager.gamePageInstance.SetSounds(new[]{"Vo/great_f","Vo/23","Vo/good_f"});
        GamePageManager.gamePageInstance.PlayRandomSound();
    }

    public void ChangeBgColor(GameObject go)
    {
        // Uses the button's position among its siblings rather than its name, so the tint bar's
        // child order must match _hsvs.
        var index = DisplayGameObjects.GetIndexInParent(go);

        ChangeBgColor(index);

    }

    void ChangeBgColor(int index)
    {
        // An index outside 0–14 throws IndexOutOfRangeException.
        var hsv = _hsvs[index];

        shoesMat.SetFloat("_Hue", hsv.h);
        shoesMat.SetFloat("_Saturation", hsv.s);
        shoesMat.SetFloat("_Value", hsv.v);
    }

    public void ChangePattern(GameObject go)
    {
        var index = go.name.Substring(go.name.LastIndexOf("_") + 1);

        // The name suffix is spliced into a path under Level1/shoes, so a button ending in _3
        // loads rainshoesshading_3.png; the coroutine then swaps the pattern renderer's sprite.
        var path = "Level1/shoes/rainshoesshading_" + index + ".png";

        StartCoroutine(LoadSpriteAndReplace(path, pattern));


        GamePageManager.gamePageInstance.SetSounds(new[]{"Vo/great_f","Vo/23","Vo/good_f"});
        GamePageManager.gamePageInstance.PlayRandomSound();
    }

    /// <summary>
    /// Builds a sticker at runtime from the button's Icon image. It gets a SpriteRenderer on the UI
    /// sorting layer, a trigger BoxCollider2D so UI-layer overlap tests can find it, and a
    /// SpriteDrag for world-space dragging. At most 20 stickers are allowed; a click beyond that
    /// plays an error sound and adds nothing.
    /// </summary>
    public void AddSticker(GameObject go)
    {
        if (stickerContainer.childCount >= 20)
        {
            AudioManager.Instance.PlaySoundEffect("UI/Error", 1f, 0.2f);
            return;
        }

        GamePageManager.gamePageInstance.SetSounds(new[]{"Vo/great_f","Vo/23","Vo/good_f"});
        GamePageManager.gamePageInstance.PlayRandomSound();

        var scale = 0.8f;
        var icon = go.transform.Find("Icon").GetComponent<Image>();
        var sticker = new GameObject(icon.sprite.name);

        sticker.transform.parent = stickerContainer;
        sticker.transform.localPosition = new Vector3(1.3f, 1f, -0.2f);
        // Starts at zero scale so the 0.3 s OutBack tween pops it up to 0.8.
        sticker.transform.localScale = Vector3.one * scale * 0;

        sticker.transform.DOScale(Vector3.one * scale, 0.3f).SetEase(Ease.OutBack);

        var sr = sticker.AddComponent<SpriteRenderer>();

        sr.sprite = icon.sprite;
        sr.sortingLayerName = "UI";
        sr.sortingOrder = 0;

        var collider = sticker.AddComponent<BoxCollider2D>();

        collider.isTrigger = true;

        var drager = sticker.AddComponent<SpriteDrag>();
        drager.dragCheckUGUI = false;
        drager.dragOffsetZ = -1f;
        drager.isDragOriginPoint = true;
        drager.dragOffset = new Vector2(-0.25f, 0.25f);
        // On drop, scale goes back to 0.8, and the sticker is removed if its position overlaps no
        // UI-layer collider.
        drager.OnEndDragAction += (obj) =>
        {
            obj.transform.localScale = Vector3.one * scale;

            var allHits = Physics2D.OverlapPointAll(obj.transform.position, (1 << LayerMask.NameToLayer("UI")));

            if (allHits == null || allHits.Length == 0)
            {
                Transform temp = obj.transform;
                Destroy(obj);
                
                temp.DOScale(Vector3.zero, scale).SetEase(Ease.InBack).OnComplete(() =>
                {
                    Destroy(temp.gameObject);
                });
            }
        };

        // Captured by the drag closure, so each sticker tracks its own previous mouse position
        // across drag frames.
        var mousePrePos = Vector3.zero;

        drager.OnDragAction += (obj) =>
        {
            // Horizontal moves larger than 0.01 pixels flip the sprite to face the drag direction;
            // smaller moves keep its current facing.
            var directionX = Input.mousePosition.x - mousePrePos.x;

            if (Mathf.Abs(directionX) > 0.01f)
            {
                if (directionX < 0)
                {
                    drager.spriteRender.flipX = true;
                }
                else
                {
                    drager.spriteRender.flipX = false;
                }
            }

            mousePrePos = Input.mousePosition;

            // Off the UI area the sticker wobbles and turns grey, which signals that dropping it
            // here removes it; back over the UI area, its scale and white colour return.
            var allHits = Physics2D.OverlapPointAll(obj.transform.position, (1 << LayerMask.NameToLayer("UI")));

            if (allHits == null || allHits.Length == 0)
            {
                float wave = Mathf.Sin(Time.frameCount) * 0.1f;

                drager.transform.localScale += new Vector3(wave, wave, 1);

                sr.color = Color.gray;
            }
            else
            {
                obj.transform.localScale = Vector3.one * scale;

                sr.color = Color.white;
            }
        };
    }

    float[] RGBConvertToHSV(Color32 rgb)
    {
        float r = rgb.r;
        float g = rgb.g;
        float b = rgb.b;
        float[] hsv = new float[3];
        var min = Math.Max(r, Math.Max(g, b));
        var max = Math.Min(r, Math.Min(g, b));
        if (r == min)
            hsv[0] = ((g - b) / (min - max));
        if (g == min)
            hsv[0] = 2 + (b - r) / (min - max);
        if (b == min)
            hsv[0] = 4 + (r - g) / (min - max);
        hsv[0] = hsv[0] * 60;
        if (hsv[0] < 0)
            hsv[0] = hsv[0] + 360;

        hsv[1] = min;
        hsv[2] = (min - max) / min;
        return hsv;

    }
		
    float[] rgb2hsv(Color32 color)
    {
        int r = color.r;
        int g = color.g;
        int b = color.b;
        float R, G, B;
        float H = 0, L = 0, S = 0;
        float[] value = new float[3];
        //RGB三个数分别除以255，大小在0-1之间
        R = r / 255.0f;
        G = g / 255.0f;
        B = b / 255.0f;

        float maxValue = Math.Min(R, Math.Min(G, B));
        float minValue = Math.Max(R, Math.Max(G, B));
        //当R=G=B，即灰度时，可以看到为黑白之间的灰度，其饱和度为零，色相不确定
        //因此此时H=0，S=0，L=R=G=B=（max+min）/2
        if (maxValue == minValue)
        {
            L = maxValue;
            value[0] = value[1] = 0;
            value[2] = L;
            return value;
        }
    
        float tempValue = R == maxValue ? G - B : B == maxValue ? R - G : B - R;

        float temp = R == maxValue ? 3 : B == maxValue ? 1 : 5;

        H = 60 * (temp - (tempValue / (minValue - maxValue)));

        S = ((minValue - maxValue) / minValue);

        L = minValue;

        value[0] = H;
        value[1] = S;
        value[2] = L;
        return value;
    }
				
    /// <summary>
    /// Once the player confirms, resets the tint to default 14, removes the pattern sprite, clears
    /// the painted canvas and destroys every sticker; cancelling changes nothing.
    /// </summary>
    public void ClearAll()
    {
        ConfirmPopUpController confirm = ConfirmPopUpController.CreateAlert();
        // Enlarges the text by 5 on this newly created alert.
        confirm.txtInfo.fontSize += 5;
        confirm.Show("Delete it?", (obj) =>
        {
            if (obj)
            {
                ChangeBgColor(14);
                pattern.sprite = null;
                shoesPaint.ClearCanvas();

                foreach (Transform stickerTransform in stickerContainer)
                {
                    Destroy(stickerTransform.gameObject);
                }
            }
        });
    }

    protected override void OnClose()
    {
        base.OnClose();
        GamePageManager.gamePageInstance.ResetSoundRandCount();

        // Passes this popup to the game view controller's RefreshShoes after the base close.
        MakeupPageManager.Instance.gameViewController.RefreshShoes(this);
    }
}
