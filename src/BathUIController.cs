/*
 * Drives the bath scene's tool bars and top buttons with DOTween. ShowUI slides the first bar and
 * its items in, then drops the top buttons. ShowSecondBar swaps the first bar for a second bar
 * whose scroll content is reparented from a given panel, and HideSecondBar reverses this.
 * BlockLayer.Show and Remove bracket each transition so input stays blocked until the last tween
 * of the step ends. ClearSecondBarContent keeps at most one panel in the second bar's content by
 * parking the previous one under this object.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class BathUIController : MonoBehaviour
{
    public RectTransform btnHome;
    public RectTransform btnStore;
    public RectTransform btnMoregame;

    public RectTransform firstBar;
    public RectTransform secondBar;
    private RectTransform m_SecondContent;

    public RectTransform handTip;
    private Sequence m_HandTipQue;

    public RectTransform shampoIcons;

    void Awake()
    {
        // The scroll content is looked up once here and used by ShowSecondBar, HideSecondBar and
        // ClearSecondBarContent. Both bars start hidden until ShowUI or ShowSecondBar activates
        // them.
        m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content") as RectTransform;
        firstBar.gameObject.SetActive(false);
        secondBar.gameObject.SetActive(false);
    }

    public void UnlockToolsAndDecoras()
    {
        UnlockToolIcons(shampoIcons);
    }

    void UnlockToolIcons(Transform icons)
    {
        if (icons)
        {
            // Passing true includes inactive children, so hidden icons are unlocked too; a null or
            // destroyed icons transform is skipped by the check above.
            ToolIconButton[] btns = icons.GetComponentsInChildren<ToolIconButton>(true);
            foreach (var item in btns)
            {
                item.Unlock(false);
            }
        }
    }

    public void UnlockLevels()
    {
        // Only tools whose shop type is Full_Level are unlocked, including those on inactive
        // children.
        BaseTool[] tools = firstBar.GetComponentsInChildren<BaseTool>(true);
        foreach (var item in tools)
        {
            if (item.iapShopType == IapPopUp.IapShopType.Full_Level)
                item.Unlock();
        }
    }

    public void HideHandTip()
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        // The previous loop is stopped first so that two sequences never move the hand at once.
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(true);
        // Starts transparent, whatever an earlier loop left, so each loop fades the hand in.
        handTip.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0);

        handTip.position = startPos;
        handTip.transform.SetAsLastSibling();

        // One loop lasts during + 0.6 s: a 0.2 s fade-in, the move, a 0.2 s fade-out and a 0.2 s
        // pause. With during = 1 it repeats every 1.6 s until HideHandTip or the next ShowHandTip.
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<UnityEngine.UI.Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during, false).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<UnityEngine.UI.Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1, LoopType.Restart);
        m_HandTipQue.Play();
    }

    public IEnumerator ShowUI(float delay = 0f)
    {
        BlockLayer.Show("BlockLayer2");

        firstBar.gameObject.SetActive(true);
        // Children 1 to 6 are pushed 200 left, and child 0 is left alone. After the bar lands at x
        // 85, each item tweens back by 200, so an item at x 40 goes to -160 and then returns to
        // 40.
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            var pos = child.anchoredPosition;
            pos.x -= 200;
            child.anchoredPosition = pos;
        }

        yield return new WaitForSeconds(0.4f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(0.05f);

        // Items come back 0.1 s apart, each with its own click sound.
        for (int i = 1; i < firstBar.childCount && i < 7; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);

            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            yield return new WaitForSeconds(0.1f);
        }

        // Input is released before the top buttons drop.
        BlockLayer.Remove();
        
        yield return new WaitForSeconds(0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // The buttons drop to y -60 at 0.1 s intervals. The last sound argument, 0.2, matches the
        // final button's delay.
        btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
    }


    public void HideFirstBar()
    {
        // Killing first stops a running slide, such as the return tween from HideSecondBar, so two
        // tweens never fight over x.
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() => { firstBar.gameObject.SetActive(false); });
    }

    public void ShowSecondBar(RectTransform bar)
    {
        // Timeline: the first bar leaves between 0.4 and 0.8 s, and the second bar enters between
        // 1.0 and 1.4 s and then releases input. The panel then slides from half its height down
        // to y 0 between 1.4 and 2.15 s. Each sound's last argument matches its tween's delay.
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
        // The panel becomes the content's only child. Its scale is reset because reparenting can
        // leave a different local scale.
        bar.SetParent(m_SecondContent);
        bar.localScale = Vector3.one;
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);

        // The content is sized to the panel's height, and the scroll position is reset.
        m_SecondContent.sizeDelta = new Vector2(m_SecondContent.sizeDelta.x, bar.sizeDelta.y);
        m_SecondContent.anchoredPosition = Vector2.zero;

        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1);
        secondBar.DOAnchorPosX(85, 0.4f).SetDelay(1f).SetEase(Ease.OutBack).OnComplete(()=> { BlockLayer.Remove();});

        bar.DOKill(false);
        bar.DOAnchorPosY(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
    }

    public void HideSecondBar()
    {
        BlockLayer.Show("BlockLayer2");

        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
        // The second bar leaves to x -120 between 0.4 and 0.8 s, and the first bar returns between
        // 0.9 and 1.3 s. Input is released only when the first bar lands.
        secondBar.DOAnchorPosX(-120, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() => { secondBar.gameObject.SetActive(false);});

        firstBar.gameObject.SetActive(true);
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.9f);
        firstBar.DOAnchorPosX(85, 0.4f).SetDelay(0.9f).SetEase(Ease.OutBack).OnComplete(() => { BlockLayer.Remove();});

        // If the shampoo panel was the one shown, closing the bar reports the shampoo choice to
        // the game view.
        if (m_SecondContent.GetChild(0) == shampoIcons)
        {
            BathPageManager.Instance.gameViewController.OnShampooConfirmed();
        }
    }

    void ClearSecondBarContent()
    {
        if (m_SecondContent.childCount > 0)
        {
            RectTransform child = m_SecondContent.GetChild(0) as RectTransform;
            // The previous panel moves back under this object, far off screen at 2000, 2000, and
            // is deactivated so it is neither seen nor clickable.
            child.SetParent(transform);
            child.anchoredPosition = new Vector2(2000, 2000);
            child.gameObject.SetActive(false);
        }
    }

    public void ShowBathPopup(Transform btn)
    {

    }

    public void ShowShoesPopup(Transform btn)
    {

    }

    public void ShowUmbrellaTool(Transform btn)
    {

    }

    public void ShowSecondShampoo()
    {
        ShowSecondBar(shampoIcons);
    }

    public void ShowProgressPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("BathChecklistPopup", btn);
    }
}
