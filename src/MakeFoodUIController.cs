/*
 * Drives the make-food screen's two side bars, its three top buttons, a looping hand hint and the
 * popups for each cooking step. Awake hides both bars and every SecondIcons group; ShowUI then
 * slides the first bar in and staggers its children, and ShowSecondBar and HideSecondBar swap the
 * bars while BlockLayer blocks input until the incoming bar's tween completes. The second bar's
 * scroll Content holds one group at a time: ClearSecondBarContent parks the current group under
 * this object before a new one is parented in. Popup openers pass a prefab name and a start
 * Transform to BasePopUp.Show.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MakeFoodUIController : MonoBehaviour 
{
    #region AutoCode

    /*START*/
    public RectTransform btnHome;
public RectTransform btnStore;
public RectTransform btnMoregame;
public RectTransform firstBar;
public RectTransform secondBar;
    /*AUTO*/
    #endregion

    public RectTransform[] SecondIcons;

    public RectTransform handTip;
    RectTransform m_SecondContent;

    Sequence m_HandTipQue;

    void Awake()
    {
        // The path is relative to secondBar, and ShowSecondBar and ClearSecondBarContent depend on
        // this reference, so Awake has to run before either of them.
        m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content") as RectTransform;

        firstBar.gameObject.SetActive(false);
        secondBar.gameObject.SetActive(false);

        // Icon groups start hidden; ShowSecondBar activates whichever group it is given.
        foreach (var icons in SecondIcons)
        {
            icons.gameObject.SetActive(false);
        }
    }

    public void UnlockToolsAndDecoras()
    {
        foreach (var icons in SecondIcons)
        {
            UnlockToolIcons(icons);
        }
    }

    /// <summary>
    /// The true argument includes inactive children, so groups that are hidden are unlocked too; a
    /// null or destroyed group fails the check and is skipped.
    /// </summary>
    void UnlockToolIcons(Transform icons)
    {
        if (icons)
        {
            var icon = icons.GetComponentsInChildren<ToolIconButton>(true);
            foreach (var i in icon)
            {
                i.Unlock(false);
            }
        }
    }

    public void UnlockLevels()
    {
        // Inactive children are searched as well, so this works while the first bar is hidden;
        // only tools whose shop type is Full_Level are unlocked.
        BaseTool[] iaps = firstBar.GetComponentsInChildren<BaseTool>(true);
        foreach (var iap in iaps)
        {
            if (iap.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                iap.Unlock();
            }
        }
    }

    #region 口袋提示特效

    public void HideHandTip()
    {
        // Killing without completing leaves the hand where it stopped before hiding it.
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        // Any previous loop is killed, so only one sequence ever drives the hand.
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(true);

        var image = handTip.GetComponentInChildren<Image>();
        // Starts transparent so each loop fades the hand in.
        image.color = new Color(1, 1, 1, 0);
        handTip.position = startPos;
        // Moving it to the last sibling makes it draw above the other UI under the same parent.
        handTip.transform.SetAsLastSibling();

        // Each cycle is fade in 0.2s, move for during seconds, fade out 0.2s, then wait 0.2s; with
        // during = 1 a cycle lasts 1.6s and restarts at startPos. Loops of -1 repeat it until
        // HideHandTip or the next ShowHandTip kills it.
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(image.DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(image.DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1, LoopType.Restart);
        m_HandTipQue.Play();
    }

    #endregion

    #region

    /// <summary>
    /// Coroutine, so callers start it with StartCoroutine. Input stays blocked while the first bar
    /// and its children animate in, and the top buttons drop in afterwards.
    /// </summary>
    public IEnumerator ShowUI(float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        
        BlockLayer.Show("BlockLayer2");
        firstBar.gameObject.SetActive(true);
        // Child 0 is skipped, and at most children 1 to 6 are shifted 200 to the left, so the
        // later loop can slide them back into their layout positions.
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            Vector2 v = child.anchoredPosition;
            v.x -= 200;
            child.anchoredPosition = v;
        }

        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // The children wait until the bar's slide to x 85 has completed.
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            // The target is read in each pass, so every child returns to its position from before
            // the 200 shift; children start 0.1s apart.
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            yield return new WaitForSeconds(0.1f);
        }
        
        // Input is unblocked as soon as the last child has started moving; the top buttons animate
        // without a block.
        BlockLayer.Remove();
        yield return new WaitForSeconds(0.25f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Each button drops to y -60, with the next one starting 0.1s later.
        btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
    }

    public void HideFirstBar()
    {
        // Killing the running show tween stops it from competing with the slide out to x -90; the
        // bar is deactivated only once that slide finishes.
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() => {
            firstBar.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Timeline from the call: the first bar leaves between 0.4s and 0.8s, the second bar enters
    /// between 1.0s and 1.4s and then removes the block layer, and the given group lowers to y 0
    /// between 1.4s and 2.15s.
    /// </summary>
    public void ShowSecondBar(RectTransform bar)
    {
        Debug.Log("ShowSecondBar");
        BlockLayer.Show("BlockLayer2");

        // This must come before reparenting, so the previous group moves out and Content holds
        // only the new one.
        ClearSecondBarContent();
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        firstBar.DOAnchorPosX(-90, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() => {
            firstBar.gameObject.SetActive(false);

        });

        secondBar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);
        bar.SetParent(m_SecondContent);
        bar.localScale = Vector3.one;
        // The group starts half its height up, for example y 200 for a height of 400, and the
        // tween below lowers it to 0.
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);

        // Content height is set to the group's height, and Content goes back to the top of the
        // scroll view.
        m_SecondContent.sizeDelta = new Vector2(m_SecondContent.sizeDelta.x, bar.sizeDelta.y);
        m_SecondContent.anchoredPosition = Vector2.zero;
        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1f);
        secondBar.DOAnchorPosX(85, 0.4f).SetDelay(1).SetEase(Ease.OutBack).OnComplete(()=> {
            BlockLayer.Remove();
        });

        bar.DOKill(false);
        bar.DOAnchorPosY(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// Reverses ShowSecondBar: the second bar leaves to x -120 between 0.4s and 0.8s, and the first
    /// bar returns to x 85 between 0.9s and 1.3s, with its completion removing the block layer. The
    /// group stays in Content until the next ShowSecondBar.
    /// </summary>
    public void HideSecondBar()
    {
        BlockLayer.Show("BlockLayer2");

        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        secondBar.DOAnchorPosX(-120, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() => {
            secondBar.gameObject.SetActive(false);
        });

        firstBar.gameObject.SetActive(true);
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.9f);
        firstBar.DOAnchorPosX(85, 0.4f).SetDelay(0.9f).SetEase(Ease.OutBack).OnComplete(() => {
            BlockLayer.Remove();
        });
    }

    /// <summary>
    /// Only the first child is moved; it is parked at (2000, 2000) under this object and hidden, so
    /// a later ShowSecondBar can reactivate it.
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

    #endregion

    public void ShowWashVegetablePopup(Transform startPos)
    {
        BasePopUp.Show<WashVegetablePopupController>("WashVegetablePopup", startPos);
    }

    public void ShowCutVegetablePopup(Transform startPos)
    {
        BasePopUp.Show<CutVegetablePopupController>("CutVegetablePopup", startPos);
    }

    public void ShowMakeSoupPopup(Transform startPos)
    {
        BasePopUp.Show<MakeSoupPopupController>("MakeSoupPopup", startPos);
    }

    public void ShowPourSoupPopup(Transform startPos)
    {
        BasePopUp.Show<PourSoupPopupController>("PourSoupPopup", startPos);
    }

    public void ShowJigsawPizzaPopup(Transform startPos)
    {
        JigsawSecondPopController controller = BasePopUp.Show<JigsawSecondPopController>("JigsawPizzaPopup", startPos);

        // A handler is added on every call; it tells the game view controller the pizza step is
        // done.
        controller.OnFinished += () =>
        {
            MakeFoodPageManager.Instance.gameViewController.OnMakePizzaDone();
        };
    }

    public void ShowProgressPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("MakeupChecklistPopup", btn);
    }
}
