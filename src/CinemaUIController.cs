/*
 * Animates the cinema page's side bars, top buttons and a looping hand hint with DOTween, using
 * BlockLayer to stop input while bars move. ShowUI brings in the first bar, its buttons and the
 * top buttons. ShowSecondBar swaps the first bar for the second and parents one panel into the
 * second bar's scroll content; HideSecondBar reverses that. The scroll content holds one panel at
 * a time, and ClearSecondBarContent sends the previous panel back under this object before a new
 * one is placed. Unlock calls reach tool icons under the popcorn panel and full-level items on the
 * first bar.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CinemaUIController : MonoBehaviour {
    public RectTransform btnHome;
    public RectTransform btnStore;
    public RectTransform btnMoregame;

    public RectTransform firstBar;
    public RectTransform secondBar;
    private RectTransform m_SecondContent;
    [FormerlySerializedAs("FragranceIcons")]
    public RectTransform popcornIcons;

    public RectTransform handTip;
    private Sequence m_HandTipQue;

    private void Awake() {
        // Found by path once. ShowSecondBar, HideSecondBar and ClearSecondBarContent all use it,
        // so this hierarchy path must stay as written.
        m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content") as RectTransform;
        firstBar.gameObject.SetActive(false);
        secondBar.gameObject.SetActive(false);
        popcornIcons.gameObject.SetActive(false);
    }

    public void UnlockToolsAndDecoras() {
        UnlockToolIcons(popcornIcons);
    }

    void UnlockToolIcons(Transform icons) {
        if (icons) {
            var toolsButtons = icons.GetComponentsInChildren<ToolIconButton>(true);
            foreach (ToolIconButton toolIconButton in toolsButtons) {
                toolIconButton.Unlock();
            }
        }
    }

    public void UnlockLevels() {
        var bars = firstBar.GetComponentsInChildren<BaseTool>(true);

        for (int i = 0; i < bars.Length; i++) {
            BaseTool item = bars[i];
            // Only items sold under the full-level shop type are unlocked here; other items keep
            // their state.
            if (item.iapShopType == IapPopUp.IapShopType.Full_Level) {
                item.Unlock();
            }
        }
    }

    public void HideHandTip() {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during) {
        // Killing the previous sequence first keeps two looping hints from running at once on the
        // same object.
        m_HandTipQue.Kill(false);

        handTip.gameObject.SetActive(true);
        // Starts fully transparent so the first step of the sequence can fade it in.
        handTip.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 0);
        handTip.position = startPos;
        handTip.transform.SetAsLastSibling();

        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        // A loop count of -1 repeats forever: fade in, move, fade out, pause 0.2s, and again,
        // until HideHandTip or the next ShowHandTip kills it.
        m_HandTipQue.SetLoops(-1);
        m_HandTipQue.Play();
    }

    public IEnumerator ShowUI(float delay = 0f) {

        yield return new WaitForSeconds(delay);

        BlockLayer.Show();
        firstBar.gameObject.SetActive(true);

        // Children 1 to 6 are pushed 200 units left so they can slide back one by one after the
        // bar arrives; child 0 stays put. With ten children, only indices 1 to 6 move.
        for (int i = 1; i < firstBar.childCount && i < 7; i++) {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            Vector2 pos = child.anchoredPosition;
            pos.x = pos.x - 200;
            child.anchoredPosition = pos;
        }
        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Waits for the bar to finish sliding to x = 85 before its buttons follow.
        yield return firstBar.DOAnchorPosX(85f, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < firstBar.childCount && i < 7; i++) {
            var child = firstBar.GetChild(i) as RectTransform;
            // Each button tweens back its 200 units, started 0.1s apart, so six buttons take about
            // 0.6s to all begin moving.
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            yield return new WaitForSeconds(0.1f);
        }
        // Input is freed once every bar button has started moving; the top buttons then drop in
        // with staggered 0.1s delays.
        BlockLayer.Remove();
        yield return new WaitForSeconds(0.25f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
    }

    public void HideFirstBar() {
        firstBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");

        firstBar.DOAnchorPosX(-90f, 0.4f).SetEase(Ease.InBack)
        .OnComplete(() => {
            firstBar.gameObject.SetActive(false);
        });
    }

    public void ShowFirstBar() {
        firstBar.gameObject.SetActive(true);

        firstBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.9f);
        firstBar.DOAnchorPosX(85f, 0.4f).SetDelay(0.9f).SetEase(Ease.OutBack)
        .OnComplete(() => {
            
        });
    }

    public void ShowSecondBar(RectTransform bar) {
        Debug.Log("ShowSecondBar");
        // Input stays blocked until the second bar finishes sliding in, roughly 1.4s after this
        // call.
        BlockLayer.Show();
        ClearSecondBarContent();

        firstBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.4f);

        firstBar.DOAnchorPosX(-90f, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack)
        .OnComplete(() => {
            firstBar.gameObject.SetActive(false);
        });

        secondBar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);

        bar.SetParent(m_SecondContent);
        bar.localScale = Vector3.one;
        // The panel starts half its height above its resting place and slides down to y = 0 from
        // 1.4s; a 400-high panel starts at y = 200.
        bar.anchoredPosition = new Vector2(0f, bar.sizeDelta.y * 0.5f);

        // The scroll content takes the panel's height and is reset to the top, so the new panel
        // does not appear scrolled.
        m_SecondContent.sizeDelta = new Vector2(m_SecondContent.sizeDelta.x, bar.sizeDelta.y);
        m_SecondContent.anchoredPosition = Vector2.zero;

        secondBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 1f);

        secondBar.DOAnchorPosX(85f, 0.4f).SetDelay(1f).SetEase(Ease.OutBack)
        .OnComplete(() => {
            BlockLayer.Remove();
        });

        bar.DOKill(false);
        bar.DOAnchorPosY(0f, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
    }

    public void HideSecondBar() {
        BlockLayer.Show();

        secondBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.4f);

        // The second bar leaves after 0.4s and the first bar returns after 0.9s; input is freed
        // only once the first bar has arrived.
        secondBar.DOAnchorPosX(-120f, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack)
        .OnComplete(() => {
            secondBar.gameObject.SetActive(false);
        });

        firstBar.gameObject.SetActive(true);

        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.9f);

        firstBar.DOAnchorPosX(85f, 0.4f).SetDelay(0.9f).SetEase(Ease.OutBack)
        .OnComplete(() => {
            BlockLayer.Remove();
        });

        // The panel still sitting in the scroll content decides this: only when it is the popcorn
        // icons does the game view refresh popcorn.
        if (m_SecondContent.GetChild(0) == popcornIcons) {
            CinemaPageManager.Instance.gameViewController.RefreshPopcorn();
        }
    }

    void ClearSecondBarContent() {
        // Only child 0 is moved. It goes back under this object, far off-screen at (2000, 2000),
        // and is hidden so ShowSecondBar can reuse it later.
        if (m_SecondContent.childCount > 0) {
            RectTransform child = m_SecondContent.GetChild(0) as RectTransform;
            child.SetParent(transform);
            child.anchoredPosition = new Vector2(2000f, 2000f);
            child.gameObject.SetActive(false);
        }
    }

    public void ShowColaPopup(Transform btn) {
        BasePopUp.Show<MakeColaPopupController>("MakeColaPopup", btn);
    }

    public void ShowCandyPopup(Transform btn) {
        BasePopUp.Show<ChooseCandyPopupController>("ChooseCandyPopup", btn);
    }

    /// <summary>
    /// Unlike the other popup openers, this one returns the popup so the caller can work with it.
    /// </summary>
    public JigsawSecondPopController ShowGlassesPopup(Transform btn) {
        return BasePopUp.Show<JigsawSecondPopController>("JigsawGlassesPopup", btn);
    }

    public void ShowProgressPopup(Transform btn) {
        BasePopUp.Show<CheckListPopup>("MakeupChecklistPopup", btn);
    }
}
