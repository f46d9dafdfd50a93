/*
 * A makeup popup with two stages. In the first, a cleaning tool dragged over face slots fades each
 * slot's alpha. When a slot reaches zero, the tool is sent back and destroyed, the armature
 * animates, a default lipstick is set and the lower toolbar opens. In the second, buttons whose
 * names end in "_N" choose lipstick, eyebrow, eyelash or eyeshadow sprites from StreamingAssets,
 * and the chosen numbers are stored in public index fields. ShowSecondBar keeps a single icon bar
 * in secondContent at a time. On close, the popup passes itself to the game view's RefreshMakeup.
 */
using DG.Tweening;
using UnityEngine;
using Bone2D;
using UnityEngine.UI;
using System;

public class MakeupPopupController : BasePopUp
{
    [Space]
    public Transform stickerContainer;
    public Armature mainArmature;
    public RectTransform secondContent;
    public RectTransform secondIconsParent;
    public RectTransform handTip;
    public Material lipMat;
    public Image lipStick, eyebrow, eyebrowNormal, eyelash, eyeshadow;
    [HideInInspector]
    public int lipstickIndex, eyebrowIndex, eyelashIndex, eyeshadowIndex;
    public RectTransform topUI, bottomUI;
    [HideInInspector]
    public bool isCleanDone;


    [Space]
    public Slot hairParent;
    public Slot water;
    public Slot[] messHair;


    /// <summary>
    /// Fifteen colours, the same count as dibanColors and _hsvs.
    /// </summary>
    private Color32[] penColors = new[]
    {
        new Color32(255,117,3,255),
        new Color32(255,179,3,255),
        new Color32(255,237,3,255),
        new Color32(255,255,255,255),
        new Color32(146,65,0,255),
        new Color32(0,196,0,255),
        new Color32(0,196,137,255),
        new Color32(0,196,191,255),
        new Color32(0,152,196,255),
        new Color32(0,96,196,255),
        new Color32(9,0,202,255),
        new Color32(83,0,202,255),
        new Color32(198,19,216,255),
        new Color32(239,2,103,255),
        new Color32(72,72,72,255)

    };
    private Color32[] dibanColors = new[]
    {
        new Color32(242,238,156,255),
        new Color32(242,224,166,255),
        new Color32(242,205,166,255),
        new Color32(245,163,138,255),
        new Color32(250,150,155,255),
        new Color32(253,150,212,255),
        new Color32(216,150,242,255),
        new Color32(164,150,242,255),
        new Color32(136,168,233,255),
        new Color32(134,219,251,255),
        new Color32(143,255,251,255),
        new Color32(143,255,202,255),
        new Color32(147,255,134,255),
        new Color32(148,80,55,255),
        new Color32(238,238,238,255)
    };

    private HSV[] _hsvs = new[]{
        new HSV(80,0.9f, 1f),
        new HSV(64,0.9f, 1f),
        new HSV(46,1.27f, 1.2f),
        new HSV(22,1.07f, 1.2f),
        new HSV(19,1.07f, 1.26f),
        new HSV(0,0.94f, 1.26f),
        new HSV(312,1.07f, 1.1f),
        new HSV(275,1.07f, 1.1f),
        new HSV(256,1.07f, 1.1f),
        new HSV(235,1.07f, 1.1f),
        new HSV(214,1.07f, 1.1f),
        new HSV(193,1.07f, 1.1f),
        new HSV(153,1.07f, 1.1f),
        new HSV(53,1.41f, 0.82f),
        new HSV(0,0f, 1.18f),
    };


    void Awake()
    {
        lipstickIndex = eyebrowIndex = eyelashIndex = eyeshadowIndex = -1;
        // Iterating a Transform visits its direct children. Each child must be a RectTransform, or
        // the foreach cast throws. Every icon group stays hidden until ShowSecondBar activates it.
        foreach (RectTransform trans in secondIconsParent)
        {
            trans.gameObject.SetActive(false);
        }
    }
    protected override void OnUnlockContents()
    {
        foreach (RectTransform trans in secondIconsParent)
        {
            trans.gameObject.SetActive(false);
            // GetComponent<RectTransform> on a RectTransform returns that same component, so each
            // group is passed to UnlockToolIcons as it is.
            UnlockToolIcons(trans.GetComponent<RectTransform>());
        }
    }
    protected override System.Collections.IEnumerator Start()
    {
        // Assigned before base.Start runs, and initHair runs first too, so the hair is set up
        // before the base startup coroutine.
        checkViewLoaded = MakeupPageManager.Instance.gameViewController;
        initHair();
        return base.Start();
    }

    void initHair()
    {
        int index = MakeupPageManager.Instance.gameViewController.hairIndex;
        // A hairIndex of -1 leaves the hair slot unchanged. Any other value switches the slot to
        // display 1, shows that frame on every sprite under child 1, and hides the water and
        // messy-hair slots with -1.
        if (index != -1)
        {
            hairParent.displayIndex = 1;
            foreach (RectTransform trans in hairParent.transform.GetChild(1))
            {
                var temp = trans.GetComponent<DisplaySpriteFrames>();
                temp.displayIndex = index;
            }
            water.displayIndex = -1;
            foreach (var mh in messHair)
            {
                mh.displayIndex = -1;
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        GamePageManager.gamePageInstance.ResetSoundRandCount();
    }
    protected override void OnShow()
    {
        base.OnShow();
        AudioManager.Instance.PlaySoundEffect("Vo/20");
        handTip.gameObject.SetActive(true);
        // The hand moves (-200, 150) over 0.85 s. With four loops the tween runs for about 3.4 s,
        // then the hand hides.
        handTip.DOAnchorPos(handTip.anchoredPosition + new Vector2(-200, 150), 0.85f)
            .SetLoops(4).OnComplete(() => handTip.gameObject.SetActive(false));

    }

    public void ShowSecondBar(RectTransform bar)
    {
        // Parks any bar already shown, so secondContent only ever holds the bar passed in.
        ClearSecondBarContent();

        bar.gameObject.SetActive(true);
        bar.SetParent(secondContent);
        bar.localScale = Vector3.one;
        // Starts the bar 30 percent of its width to the right, then slides it to 0. For example, a
        // 1000-wide bar starts at x = 300.
        bar.anchoredPosition = new Vector2(bar.sizeDelta.x * 0.3f, 0);
        // Content width matches the bar so the scroll area fits it, and the scroll is reset to the
        // start.
        secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
        secondContent.anchoredPosition = Vector2.zero;

        // Kills any slide still running from an earlier call, so two tweens never drive the bar at
        // once.
        bar.DOKill();
        bar.DOAnchorPosX(0, 1f).SetDelay(0.1f).SetEase(Ease.OutCirc);
    }

    private void ClearSecondBarContent()
    {
        if (secondContent.childCount > 0)
        {
            // Only child 0 is moved back under the popup, placed off-screen at (2000, 2000) and
            // hidden.
            var trans = secondContent.GetChild(0) as RectTransform;
            trans.SetParent(transform);
            trans.anchoredPosition = new Vector2(2000, 2000);
            trans.gameObject.SetActive(false);
        }
    }

    void ShowBottomUI()
    {
        isCleanDone = true;

        topUI.DOAnchorPosY(0, 0.5f);

        bottomUI.localScale = Vector3.zero;
        bottomUI.gameObject.SetActive(true);
        bottomUI.DOScale(Vector3.one, 0.5f);

        // Opens the first icon group by default once cleaning is done.
        ShowSecondBar(secondIconsParent.GetChild(0).GetComponent<RectTransform>());
    }

    void Update()
    {
    }

    public void OnHoverFace(CollisionTriggerTool tool)
    {
        // The tool's current collider must carry a Slot; its colour alpha is the cleaning progress
        // of that spot.
        Slot colliderSlot = tool.currentCollider.GetComponent<Slot>();
        Color col = colliderSlot.color;

        // Each call removes 0.01 alpha, so a fully opaque slot takes about 100 hover calls to
        // clear.
        col.a -= 0.01f;
        if (col.a <= 0)
        {
            col.a = 0;
            tool.SetDragEnable(false);

            // The callback sends the drager back. When that tween ends, the tool slides 768 local
            // units on X after 0.5 s and is destroyed, animation 0 plays, lipstick 1 is applied
            // and the bottom UI opens.
            tool.RemoveCurrentCollider(() =>
            {
                tool.drager.BackPosition();
                tool.drager.OnTweenOverAction += (obj) =>
                {
                    tool.StopSounds();
                    tool.transform.DOLocalMoveX(768, 0.3f).SetEase(Ease.OutCirc).SetRelative().SetDelay(0.5f).OnComplete(() =>
                    {
                        Destroy(tool.gameObject);
                    });
                    mainArmature.PlayAnimationByIndex(0);

                    ChangeLipstickWithIndex(1);
                    ShowBottomUI();

                };
            }, true);
            // The progress fraction is (total - target) / total. For example, total 4 and target 1
            // gives 0.75. The float division yields NaN rather than throwing if total is 0.
            float process = ((float)(tool.totalColliderCount - tool.targetColliderCount) / (float)tool.totalColliderCount);
            Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", tool.name, process);
            MakeupPageManager.Instance.quanpingsmallParticle.transform.position = colliderSlot.transform.GetChild(0).transform.position;
            MakeupPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }
        // Written back on every call, so the slot fades gradually, and stays clamped at 0 once
        // clear.
        colliderSlot.color = col;
    }

    public void ChangeLipstick(GameObject go)
    {
        // Parses the text after the last underscore: "lipstick_3" gives 3. With no underscore, the
        // whole name is parsed. A non-numeric suffix throws FormatException.
        int iname = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1));
        ChangeLipstickWithIndex(iname);
    }

    private void ChangeLipstickWithIndex(int index)
    {
        lipstickIndex = index;

        // Sets the lipstick's parent to display 2 before the sprite loads.
        lipStick.transform.parent.GetComponent<DisplayGameObjects>().displayIndex = 2;

        // Index 1 gives "Level1/lipstick/lipstickcolor_1.png". The sprite arrives asynchronously
        // in the callback.
        string file = "Level1/lipstick/lipstickcolor_" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, file, spr =>
        {
            lipStick.sprite = spr;
            // Clears the material and the rotation, and sizes the image to the loaded sprite.
            lipStick.material = null;
            lipStick.transform.eulerAngles = Vector3.zero;
            lipStick.SetNativeSize();
        }));
    }

    public void ChangeEyebrow(GameObject go)
    {
        eyebrow.gameObject.SetActive(true);
        eyebrowNormal.gameObject.SetActive(false);

        // The raw suffix builds the path, while the index is parsed. So "eyebrow_03" loads
        // eyebrow_03.png but stores 3.
        var name = go.name.Substring(go.name.LastIndexOf("_") + 1);
        eyebrowIndex = int.Parse(name);
        string file = "Level1/eyebrow/eyebrow_" + name + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, file, spr =>
        {
            eyebrow.sprite = spr;
            // Setting white also restores visibility where ResetMakeup had set a colour to
            // Color.clear.
            eyebrow.color = Color.white;
        }));
    }
    public void ChangeEyelash(GameObject go)
    {
        var name = go.name.Substring(go.name.LastIndexOf("_") + 1);
        eyelashIndex = int.Parse(name);
        string file = "Level1/eyelash/eyelash_" + name + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, file, spr =>
        {
            eyelash.sprite = spr;
            eyelash.color = Color.white;
        }));
    }
    public void ChangeEyeShadow(GameObject go)
    {
        var name = go.name.Substring(go.name.LastIndexOf("_") + 1);
        eyeshadowIndex = int.Parse(name);
        string file = "Level1/eyeshadow/eyeshadow_" + name + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, file, spr =>
        {
            eyeshadow.sprite = spr;
            eyeshadow.color = Color.white;
        }));
    }

    /// <summary>
    /// Works on raw 0–255 channels. It returns hue in [0], max in [1] and (max - min) / max in [2].
    /// Later ifs win when channels tie for max. Pure grey divides zero by zero, giving NaN.
    /// Example: (255,0,0) gives hue 0, [1] = 255, [2] = 1.
    /// </summary>
    private float[] RGBConvertToHSV(Color32 rgb)
    {
        float Red = rgb.r;
        float Green = rgb.g;
        float Blue = rgb.b;
        float[] HSV = new float[3];
        float max = Math.Max(Red, Math.Max(Green, Blue));
        float min = Math.Min(Red, Math.Min(Green, Blue));
        if (Red == max)
        {
            HSV[0] = (Green - Blue) / (max - min);
        }
        if (Green == max)
        {
            HSV[0] = 2 + (Blue - Red) / (max - min);
        }
        if (Blue == max)
        {
            HSV[0] = 4 + (Red - Green) / (max - min);
        }
        HSV[0] = HSV[0] * 60;
        if (HSV[0] < 0)
        {
            HSV[0] = HSV[0] + 360;
        }
        HSV[1] = max;
        HSV[2] = (max - min) / max;

        return HSV;
    }


    /// <summary>
    /// Scales channels to 0–1. Grey returns hue and saturation 0. Otherwise the hue is chosen by
    /// the minimum channel. Example: (0,255,0), where r is the minimum, gives diff 1 and temp 3, so
    /// h = 60 * (3 - 1) = 120, with s = 1 and v = 1.
    /// </summary>
    private float[] rgb2hsv(Color32 color)
    {
        int r = color.r;
        int g = color.g;
        int b = color.b;
        float r1, g1, b1;
        float h = 0, s = 0, v = 0;
        float[] hvs = new float[3];
        r1 = r / 255f;
        g1 = g / 255f;
        b1 = b / 255f;
        float min = Math.Min(r1, Math.Min(g1, b1));
        float max = Math.Max(r1, Math.Max(g1, b1));
        if (min == max)
        {
            v = min;
            hvs[0] = hvs[1] = 0;
            hvs[2] = v;
            return hvs;
        }
        float diff = r1 == min ? g1 - b1 : (b1 == min ? r1 - g1 : b1 - r1);
        float temp = r1 == min ? 3 : (b1 == min ? 1 : 5);

        h = 60 * (temp - diff / (max - min));
        s = (max - min) / max;
        v = max;
        hvs[0] = h;
        hvs[1] = s;
        hvs[2] = v;
        return hvs;

    }



    public void ClearAll()
    {
        // Shows a confirmation alert with its text enlarged by 5 points.
        ConfirmPopUpController cpc = ConfirmPopUpController.CreateAlert();
        cpc.txtInfo.fontSize += 5;
        cpc.Show("Delete it?", (obj) =>
        {
            // Only a true answer resets; cancelling leaves the makeup as it is.
            if (obj)
            {
                ResetMakeup();
            }
        });
    }

    private void ResetMakeup()
    {
        // Restores the default eyebrow and makes the eyelash and eyeshadow transparent. Their
        // indices go back to -1, and lipstick index 1 is reapplied.
        eyebrow.gameObject.SetActive(false);
        eyebrowNormal.gameObject.SetActive(true);
        eyebrowIndex = -1;
        eyelash.color = Color.clear;
        eyelashIndex = -1;
        eyeshadow.color = Color.clear;
        eyeshadowIndex = -1;
        int idx = isCleanDone ? 0 : 1;
        ChangeLipstickWithIndex(1);
    }

    protected override void OnClose()
    {
        base.OnClose();
        GamePageManager.gamePageInstance.ResetSoundRandCount();
        // Runs after base.OnClose and hands this popup to the game view's RefreshMakeup, which can
        // read the index fields.
        MakeupPageManager.Instance.gameViewController.RefreshMakeup(this);
    }


    /// <summary>
    /// Holds one hue, saturation and value triple; the _hsvs table is built from these.
    /// </summary>
    public class HSV
    {
        public float h;
        public float s;
        public float v;

        public HSV(float _h, float _s, float _v)
        {
            h = _h;
            s = _s;
            v = _v;
        }
    }
}
