/*
 * Drives the makeup screen's animated UI with DOTween: a first bar of tool buttons, a second bar
 * whose scroll content holds one icon panel at a time, a looping hand hint, and three top buttons.
 * Awake must run before any other call, because it caches the second bar's content and hides both
 * bars. ShowUI is a coroutine for the opening animation. ShowSecondBar and HideSecondBar swap the
 * two bars with delayed tweens, and show a BlockLayer first and remove it when the incoming bar's
 * tween completes. The panel placed in the second bar stays there until ClearSecondBarContent
 * parks it, so HideSecondBar can tell which panel was open.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class MakeupUIController : MonoBehaviour
{
    public RectTransform btnHome;
    public RectTransform btnStore;
    public RectTransform btnMoregame;

    public RectTransform firstBar;
    public RectTransform secondBar;
    private RectTransform m_SecondContent;

    public RectTransform handTip;
    private Sequence m_HandTipQue;

    public RectTransform hairIcons;
    public RectTransform umbrellaIcons;

    void Awake()
    {
        // The second bar must have this child path, because every later use of the second bar's
        // content goes through this cached reference.
        m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content") as RectTransform;

        // Both bars start hidden. ShowUI activates the first bar and ShowSecondBar activates the
        // second.
        firstBar.gameObject.SetActive(false);
        secondBar.gameObject.SetActive(false);
    }

    public void UnlockToolsAndDecoras()
    {
        UnlockToolIcons(hairIcons);
        UnlockToolIcons(umbrellaIcons);
    }

    void UnlockToolIcons(Transform icons)
    {
        if (icons)
        {
            // Passing true includes inactive children, so icons inside hidden panels are unlocked
            // too.
            foreach (var iconBtn in icons.GetComponentsInChildren<ToolIconButton>(true))
            {
                iconBtn.Unlock(false);
            }
        }
    }

    public void UnlockLevels()
    {
        // Only tools whose shop type is Full_Level are unlocked, and the search also reaches tools
        // under inactive objects.
        foreach (var tool in firstBar.GetComponentsInChildren<BaseTool>(true))
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }
        }
    }

    public void HideHandTip()
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        // Kills any running hint first, so only one sequence ever moves the hand.
        m_HandTipQue.Kill(false);

        handTip.gameObject.SetActive(true);
        // Starts transparent, whatever a sequence killed in mid-fade left, so each loop fades the
        // hand in.
        handTip.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 0);
        handTip.position = startPos;
        // Moving the hand to the last sibling draws it above the other UI under the same parent.
        handTip.transform.SetAsLastSibling();

        // Each loop fades in for 0.2s, moves for `during` with OutSine, fades out for 0.2s and
        // waits 0.2s, so one loop lasts during + 0.6s, e.g. 2.1s for 1.5. It repeats until
        // HideHandTip or the next ShowHandTip kills it.
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1);
        m_HandTipQue.Play();
    }

    public IEnumerator ShowUI(float delay = 0)
    {
        BlockLayer.Show("BlockLayer2");

        firstBar.gameObject.SetActive(true);

        // Children 1 to 6 are pushed 200 left while the bar is still off screen. Child 0 is
        // skipped and never moves.
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            var pos = child.anchoredPosition;
            pos.x -= 200;
            child.anchoredPosition = pos;
        }

        yield return new WaitForSeconds(0.4f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Waits for the bar to land at x = 85 before the buttons pop out.
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(0.05f);

        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            // Each button slides back by the same 200, starting 0.1s after the previous one, so
            // six buttons finish about 0.85s after the first starts.
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);

            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            yield return new WaitForSeconds(0.1f);
        }

        // Input is unblocked before the top buttons drop, so they are not waited on.
        BlockLayer.Remove();

        yield return new WaitForSeconds(0.25f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // The top buttons drop to y = -60 at 0.1s intervals. The third argument of each
        // PlaySoundEffect call matches the delay of the tween it goes with.
        btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
    }

    public void HideFirstBar()
    {
        // Kills any tween already running on the bar, such as its slide-in, so the two do not
        // fight over its position.
        firstBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Timeline: input is blocked and the old panel parked at 0s, the first bar leaves between 0.4s
    /// and 0.8s, the second bar enters between 1.0s and 1.4s and then unblocks input, and the panel
    /// scrolls into place between 1.4s and 2.15s.
    /// </summary>
    public void ShowSecondBar(RectTransform bar)
    {
        Debug.Log("ShowSecondBar");
        BlockLayer.Show("BlockLayer2");

        ClearSecondBarContent();

        firstBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        firstBar.DOAnchorPosX(-90, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });

        secondBar.gameObject.SetActive(true);

        bar.gameObject.SetActive(true);
        bar.SetParent(m_SecondContent);
        // SetParent keeps the world transform by default, so the local scale is reset to one after
        // reparenting.
        bar.localScale = Vector3.one;
        // The panel starts half its height up and tweens to y = 0, e.g. a 400-high panel slides
        // down from 200.
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y / 2);
        // The content height is set to the panel's height and the scroll position reset to the
        // top.
        m_SecondContent.sizeDelta = new Vector2(m_SecondContent.sizeDelta.x, bar.sizeDelta.y);
        m_SecondContent.anchoredPosition = Vector2.zero;

        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1);
        secondBar.DOAnchorPosX(85, 0.4f).SetDelay(1).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove();
        });

        bar.DOKill(false);
        bar.DOAnchorPosY(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
    }

    public void HideSecondBar()
    {
        // Timeline: the second bar leaves to x = -120 between 0.4s and 0.8s, and the first bar
        // returns to x = 85 between 0.9s and 1.3s, then unblocks input.
        BlockLayer.Show("BlockLayer2");

        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        secondBar.DOAnchorPosX(-120, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            secondBar.gameObject.SetActive(false);
        });

        firstBar.gameObject.SetActive(true);
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.9f);
        firstBar.DOAnchorPosX(85, 0.4f).SetDelay(0.9f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove();
        });

        // The panel is still in the content at this point. It is compared by reference to pick a
        // confirm callback, and other panels trigger none.
        if (m_SecondContent.GetChild(0) == hairIcons)
        {
            MakeupPageManager.Instance.gameViewController.OnHairConfirmed();
        }
        else if (m_SecondContent.GetChild(0) == umbrellaIcons)
        {
            MakeupPageManager.Instance.gameViewController.OnUmbrellaConfirmed();
        }
    }

    /// <summary>
    /// Only the first child is moved, since the content holds one panel. It goes back under this
    /// object, far off screen at (2000, 2000) and inactive, ready for a later ShowSecondBar.
    /// </summary>
    void ClearSecondBarContent()
    {
        if (m_SecondContent.childCount > 0)
        {
            var child = m_SecondContent.GetChild(0) as RectTransform;
            child.SetParent(this.transform);
            child.anchoredPosition = new Vector2(2000, 2000);
            child.gameObject.SetActive(false);
        }
    }

    public void ShowMakeupPopup(Transform btn)
    {
        BasePopUp.Show<MakeupPopupController>("MakeupPopup", btn);
    }

    public void ShowShoesPopup(Transform btn)
    {
        BasePopUp.Show<ShoesPopupController>("DecoShoesPopup", btn);
    }

    public void ShowUmbrellaTool(Transform btn)
    {
    }

    public void ShowProgressPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("MakeupChecklistPopup", btn);
    }
}
