/*
 * Runs a two-level side toolbar. ShowUI slides the first bar in, then staggers its items and the
 * header buttons. ShowSecondBar swaps the first bar for one SecondIcons bar, which it moves into
 * the scroll content of secondBar. HideSecondBar reverses that swap. Every slide that uses
 * BlockLayer.Show("BlockLayer2") is paired with a BlockLayer.Remove(0) later in the same sequence.
 * The class also runs a looping hand hint, unlocks tool and level buttons, and opens two popups.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CureUIController : MonoBehaviour
{
    public RectTransform btnHome;
    public RectTransform btnStore;
    public RectTransform btnMoregame;

    public RectTransform firstBar;
    public RectTransform secondBar;

    /// <summary>
    /// Found once in Awake. HideSecondBar and ClearSecondBarContent treat its first child as the
    /// bar currently shown.
    /// </summary>
    private RectTransform m_SecondContent;

    /// <summary>
    /// Hidden in Awake. ShowSecondBar(int) indexes into this array directly.
    /// </summary>
    public RectTransform[] SecondIcons;

    public RectTransform handTip;
    /// <summary>
    /// Holds the one looping hand sequence. Each show or hide kills it first, so two sequences
    /// never drive the hand at once.
    /// </summary>
    private Sequence m_HandTipQue;

    private void Awake()
    {
        // The path is relative to secondBar. If it does not match, this field stays null and every
        // second-bar method fails.
        m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content") as RectTransform;

        firstBar.gameObject.SetActive(false);
        secondBar.gameObject.SetActive(false);
        foreach (var item in SecondIcons)
        {
            item.gameObject.SetActive(false);
        }
    }

    public void UnlockToolsAndDecoras()
    {
        foreach (var item in SecondIcons)
        {
            UnlockToolIcons(item);
        }
    }

    void UnlockToolIcons(Transform icons)
    {
        if (icons)
        {
            // Passing true includes inactive children, which matters because Awake deactivates
            // every SecondIcons entry.
            var items = icons.GetComponentsInChildren<ToolIconButton>(true);
            foreach (var tool in items)
            {
                tool.Unlock(false);
            }
        }
    }

    public void UnlockLevels()
    {
        // Only BaseTool children of firstBar whose shop type is Full_Level are unlocked. All
        // others are left as they are.
        var levelTools = firstBar.GetComponentsInChildren<BaseTool>(true);
        foreach (var tool in levelTools)
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }
        }
    }


    public void HideHandTip()
    {
        m_HandTipQue.Kill();
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        m_HandTipQue.Kill();
        handTip.gameObject.SetActive(true);
        // Starts transparent, whatever a loop killed partway left, so each loop fades the hand in.
        handTip.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 0);
        handTip.position = startPos;
        // Moving the hand to the last sibling makes UGUI draw it above the other children of its
        // parent.
        handTip.transform.SetAsLastSibling();
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1f, 0.2f));
        // Each loop runs a 0.2 s fade in, the move, a 0.2 s fade out and a 0.2 s pause. With
        // during = 1 a loop takes 1.6 s, and it repeats until another show or hide kills it.
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0f, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1);
        m_HandTipQue.Play();
    }


    /// <summary>
    /// This is a coroutine, so callers must start it with StartCoroutine. It waits delay seconds
    /// before any UI moves.
    /// </summary>
    public IEnumerator ShowUI(float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        BlockLayer.Show("BlockLayer2");

        firstBar.gameObject.SetActive(true);
        //init position
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            var pos = child.anchoredPosition;
            pos.x += -200;
            child.anchoredPosition = pos;
        }

        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // WaitForCompletion holds the coroutine until the bar reaches x = 85, so the items slide
        // only after the bar has settled.
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;

            // Items start 0.1 s apart and each tween lasts 0.25 s, so neighbouring slides overlap.
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            yield return new WaitForSeconds(0.1f);
        }
        // The block is removed once the last item tween has started, not when it ends.
        BlockLayer.Remove(0);
        yield return new WaitForSeconds(0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Header buttons drop to y = -60 with delays of 0, 0.1 and 0.2 s.
        btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
    }

    public void HideFirstBar()
    {
        // Killing running tweens first keeps a slide-in still in progress from fighting this
        // slide-out.
        firstBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });
    }

    public void ShowSecondBar(int index)
    {
        ShowSecondBar(SecondIcons[index]);
    }

    public void ShowSecondBar(RectTransform bar)
    {
        Debug.Log("ShowSecondBar");

        BlockLayer.Show("BlockLayer2");

        // Parks whatever bar is first in the content before the new bar is parented into it.
        ClearSecondBarContent();

        firstBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        // Timeline: the first bar leaves from 0.4 to 0.8 s, secondBar arrives from 1.0 to 1.4 s,
        // and the bar drops into place from 1.4 to 2.15 s. The block is lifted when secondBar
        // arrives.
        firstBar.DOAnchorPosX(-90, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });

        secondBar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);

        bar.SetParent(m_SecondContent);
        bar.localScale = Vector3.one;
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);
        m_SecondContent.sizeDelta = new Vector2(m_SecondContent.sizeDelta.x, bar.sizeDelta.y);
        m_SecondContent.anchoredPosition = Vector2.zero;

        secondBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1f);
        secondBar.DOAnchorPosX(85, 0.4f).SetDelay(1f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove(0);
        });

        bar.DOKill();
        bar.DOAnchorPosY(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
    }

    public void HideSecondBar()
    {

        BlockLayer.Show("BlockLayer2");

        secondBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        // Reverse timeline: secondBar leaves from 0.4 to 0.8 s and the first bar returns from 0.9
        // to 1.3 s, when the block is lifted.
        secondBar.DOAnchorPosX(-120, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            secondBar.gameObject.SetActive(false);
            secondBar.Find("CloseBtn").gameObject.SetActive(false);
        });

        firstBar.gameObject.SetActive(true);

        firstBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.9f);
        firstBar.DOAnchorPosX(85, 0.4f).SetDelay(0.9f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove(0);
        });

        // Every direct child of the shown bar must have a Toggle, and a bar must already be in the
        // content.
        foreach (Transform item in m_SecondContent.GetChild(0))
        {
            item.GetComponent<Toggle>().isOn = false;
        }
    }

    private void ClearSecondBarContent()
    {
        if (m_SecondContent.childCount > 0)
        {
            var bar = m_SecondContent.GetChild(0) as RectTransform;
            bar.SetParent(transform);
            // The parked bar sits at (2000, 2000), inactive, under this object until a later
            // ShowSecondBar picks it up again.
            bar.anchoredPosition = new Vector2(2000, 2000);
            bar.gameObject.SetActive(false);
        }
    }

    public JigsawSecondPopController ShowNosePopup(Transform startPos)
    {
        // Returns the popup so the caller can attach OnFinished.
        return BasePopUp.Show<JigsawSecondPopController>("JigsawNosePopup", null);
    }

    public void ShowProgressPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("MakeupChecklistPopup", btn);
    }
}
