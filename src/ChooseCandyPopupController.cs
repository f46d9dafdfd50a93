/*
 * Runs a popup in which the player drops candies into a trash can. On show, the candy box plays
 * its first animation, and when that ends the trash can slides in. Each candy dropped on the can
 * is reparented to it and jumps in, and `OnAddToTrashcan` counts it. On the seventh candy the box
 * plays its second animation, the can slides out and particles play. `OnFinished` then closes the
 * popup and passes it to the cinema game view's `ShowCandyToMia`, which takes over its `candyBox`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bone2D;
using DG.Tweening;

public class ChooseCandyPopupController : BasePopUp
{
    public RectTransform handTip;
    public RectTransform handClickTip;
    public RectTransform trashCan;
    public Armature candyBox;
    public ParticleSystem doneParticle;

    /// <summary>
    /// Counts candies whose jump into the can has finished. It is only raised, so the finish branch
    /// matches once, at exactly 7.
    /// </summary>
    private int _addCount;

    private void Awake()
    {
        trashCan.gameObject.SetActive(false);
    }

    protected override void OnUnlockContents()
    {
    }

    protected override IEnumerator Start()
    {
        // Assigned before handing over to `base.Start`, whose coroutine is returned unchanged.
        checkViewLoaded = CinemaPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        AudioManager.Instance.PlaySoundEffect("Vo/75");
        ShowCandyBox();
    }

    private void ShowCandyBox()
    {
        candyBox.PlayAnimationByIndex(0, () =>
        {
            ShowTrashCan(true);
        });
    }

    private void ShowTrashCan(bool show)
    {
        if (show)
        {
            trashCan.gameObject.SetActive(true);
            // `SetRelative` moves the can by 768 from wherever it is, and the hide branch moves it
            // back by -768. The pair only returns it to its start if each tween runs once and
            // completes.
            trashCan.DOAnchorPosX(768, 0.5f).SetRelative().OnComplete(() =>
            {

            }).SetEase(Ease.OutBack);
        }
        else
        {
            trashCan.DOAnchorPosX(-768, 0.5f).SetRelative().OnComplete(() =>
            {
                trashCan.gameObject.SetActive(false);
            }).SetEase(Ease.InBack);
        }
    }

    public void OnCandyHoverTrashCan(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        var Parent = tool.currentCollider.transform;
        // The world position is captured before reparenting, because `DOJump` works in world space
        // while the candy now hangs under the collider.
        var tPos = tool.currentCollider.transform.position;
        tool.transform.parent = Parent;
        tool.transform.DORotate(new Vector3(0, 0, 360), 0.5f).SetRelative();
        tool.transform.DOScale(tool.transform.localScale * 0.5f, 0.5f);
        tool.transform.DOJump(tPos, 1f, 1, 0.5f).OnComplete(() =>
        {
            trashCan.DOShakeAnchorPos(0.5f, 10, 20, 40).OnComplete(() =>
            {

            });
            OnAddToTrashcan();
        });
    }

    private void OnAddToTrashcan()
    {
        // The pre-increment makes the seventh completed jump the first to compare true.
        if (++_addCount == 7)
        {
            candyBox.PlayAnimationByIndex(1);
            ShowTrashCan(false);
            doneParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            StartCoroutine(OnFinished());
        }
    }

    private IEnumerator OnFinished()
    {
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(0.5f);
        BlockLayer.Remove(0f);
        // The popup closes before the hand-over. `ShowCandyToMia` still uses this controller's
        // `candyBox` half a second later.
        Close();
        yield return new WaitForSeconds(0.5f);
        CinemaPageManager.Instance.gameViewController.ShowCandyToMia(this);
    }

    protected override void OnClose()
    {
        base.OnClose();
        GamePageManager.gamePageInstance.ResetSoundRandCount();
    }
}
