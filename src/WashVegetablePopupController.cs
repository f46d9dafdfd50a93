/*
 * Runs a popup that washes a carrot and then a potato. On show, the carrot slides in with a hand
 * hint pointing to the water. Dropping a vegetable on the water fixes it there and slides in the
 * sponge. Scrubbing lowers the vegetable's alpha to a floor of 0.5, after which the sponge
 * returns, slides away and the tap becomes clickable. Each tap click fades the vegetable's inner
 * image over 3 s. After the carrot the potato is brought in, and after the potato the popup closes
 * and calls `OnWashVegetableDone`. `_washIndex` tells every step which vegetable is current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WashVegetablePopupController : BasePopUp
{

    public RectTransform handTip;
    public RectTransform handClickTip;
    public ParticleSystem doneParticle;

    [Space]
    public Image tap;
    public RectTransform water;

    public ParticleSystem waterParticle;

    [Space(10)]
    public RectTransform toolCarrot;
    public RectTransform toolPotato;
    public RectTransform toolSponge;

    /// <summary>
    /// Only feeds the sine wobble, and grows by one per sponge hover call.
    /// </summary>
    private int _hoverCount;
    /// <summary>
    /// 0 before the first tap click, 1 after the carrot's, 2 after the potato's.
    /// </summary>
    private int _washIndex;

    private void Awake()
    {
    }

    protected override IEnumerator Start()
    {
        checkViewLoaded = MakeFoodPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnUnlockContents()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public void OnVegetableHoverWater(CollisionTriggerTool tool)
    {
        var toolGo = tool.gameObject;
        var oldTran = tool.transform;
        tool.SetDragEnable(false);

        tool.drager.enabled = false;
        Destroy(tool.drager);
        // Unity defers `Destroy` to the end of the frame, so `tool.currentCollider` and
        // `tool.drager` are still readable below.
        Destroy(tool);

        // Offset from the drag trigger point to the water collider. The jump is `SetRelative`, so
        // the trigger point lands on the water. z is zeroed to stay in the UI plane.
        var pos = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
        pos.z = 0;

        toolGo.transform.DORotate(Vector3.zero, 0.5f);
        toolGo.transform.DOJump(pos, 0.5f, 1, 0.5f).OnComplete(() =>
        {
            toolSponge.gameObject.SetActive(true);
            toolSponge.DOAnchorPosX(-768f, 0.7f).SetRelative().OnComplete(() =>
            {

            });
        }).SetRelative();
    }

    public void OnSpongeHoverVegetable(CollisionTriggerTool tool)
    {
        var imgVegetable = tool.currentCollider.GetComponent<Image>();

        var color = imgVegetable.color;
        // Each hover call removes 0.005 alpha. From 1.0, about 100 calls reach the 0.5 floor.
        color.a -= 0.005f;
        // The sine of the ever-growing counter makes the vegetable wobble in scale by up to ±0.05.
        var offsetY = Mathf.Sin(_hoverCount++) * 0.05f;
        imgVegetable.transform.parent.localScale += new Vector3(offsetY, offsetY, 0);
        if (color.a <= 0.5f)
        {
            color.a = 0.5f;
            tool.drager.BackPosition();
            // This handler is added each time the floor is reached and removes itself. It shows
            // the tap hint only after the sponge has tweened back home.
            System.Action<UGUIDrag> onBack = null;
            onBack = obj =>
            {
                tool.drager.OnTweenOverAction -= onBack;
                tool.StopSounds();
                tool.GetComponent<RectTransform>().DOAnchorPosX(768, 0.5f).SetRelative().OnComplete(() =>
                {
                    handClickTip.gameObject.SetActive(true);
                    tap.raycastTarget = true;

                    // The sponge is kept after scrubbing the carrot (`_washIndex` still 0) and
                    // destroyed after scrubbing the potato (`_washIndex` 1).
                    if (_washIndex == 1)
                    {
                        Destroy(tool.gameObject);
                    }
                });
                tool.SetDragEnable(true);
            };
            tool.drager.OnTweenOverAction += onBack;
            tool.RemoveCurrentCollider(() =>
            {
            }, false);
        }
        imgVegetable.color = color;
    }

    public void OnTapClick()
    {
        handClickTip.gameObject.SetActive(false);
        tap.raycastTarget = false;
        // A zero-duration scale of -1 flips the tap's parent at once. It is restored when the fade
        // ends.
        tap.transform.parent.DOScaleY(-1.0f, 0f);
        if (waterParticle)
        {
            waterParticle.Play();
        }
        AudioManager.Instance.PlaySoundEffect("Sounds/LV4/pour", 1f);
        RectTransform targetTool;
        // Post-increment: the first click washes the carrot and leaves 1, and the second washes
        // the potato and leaves 2.
        if (_washIndex++ == 0)
        {
            targetTool = toolCarrot;
        }
        else
        {
            targetTool = toolPotato;
        }

        // Fades the `Image` at child 0 of child 0 of the vegetable to transparent over 3 s.
        targetTool.GetChild(0).GetChild(0).GetComponent<Image>().DOFade(0f, 3f).OnComplete(() =>
        {
            targetTool.DOScale(Vector3.one * 1.3f, 0.35f).OnComplete(() =>
            {
                doneParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                // `_washIndex` 1 means the carrot was just washed. It slides out and is destroyed
                // while the potato slides in with its hint. Otherwise input is blocked and
                // `OnFinished` runs after 1 s.
                if (_washIndex == 1)
                {
                    toolCarrot.DOAnchorPosX(-768f, 0.5f).SetEase(Ease.InBack).SetRelative().SetDelay(0.5f).OnComplete(() =>
                    {
                        Destroy(toolCarrot.gameObject);
                    });
                    toolPotato.gameObject.SetActive(true);
                    toolPotato.DOAnchorPosX(768, 0.5f).SetRelative().OnComplete(() =>
                    {
                        ShowDragVegetableToWater(toolPotato);
                    }).SetDelay(0.5f);
                }
                else
                {
                    BlockLayer.Show("BlockLayer2");
                    StartCoroutine(delayCallFunc(1f, () =>
                    {
                        OnFinished();
                    }));
                }
            }).SetEase(Ease.OutBack);
            tap.transform.parent.DOScaleY(1.0f, 0f);
            if (waterParticle)
            {
                waterParticle.Stop();
            }
        });
    }

    private void ShowDragVegetableToWater(RectTransform tool)
    {
        handTip.gameObject.SetActive(true);
        // The hint starts at the vegetable's world position, then moves to the water's anchored
        // position, looping 4 times before hiding.
        handTip.transform.position = tool.transform.position;
        handTip.DOAnchorPos(water.anchoredPosition, 1f).SetLoops(4).OnComplete(() =>
        {
            handTip.gameObject.SetActive(false);
        });
    }

    private IEnumerator delayCallFunc(float delay, System.Action callBack)
    {
        yield return new WaitForSeconds(delay);
        callBack();
    }

    protected override void OnShow()
    {
        base.OnShow();
        toolCarrot.gameObject.SetActive(true);
        toolCarrot.DOAnchorPosX(768, 0.5f).SetRelative().OnComplete(() =>
        {
            ShowDragVegetableToWater(toolCarrot);
        });
    }

    private void OnFinished()
    {
        // Closes, removes the block layer shown before the 1 s delay, and reports the wash as done
        // to the game view.
        Close();
        BlockLayer.Remove(0.2f);
        MakeFoodPageManager.Instance.gameViewController.OnWashVegetableDone();
    }

    protected override void OnClose()
    {
        base.OnClose();
    }
}
