/*
 * Slides a tray along X with DOTween between startPosX (hidden) and endPosX (shown), playing tray
 * sounds and running an optional callback when each slide ends. AddToPlateAndHide reparents an
 * item onto the tray, moves it to the tray's origin and then hides the tray with it.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class TweezerPlate : MonoBehaviour
{
    private RectTransform _rectTransform;

    public int startPosX = 190;
    public int endPosX = -180;

    // Use this for initialization
    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Show(Action callback = null)
    {
        AudioManager.Instance.PlaySoundEffect("UI/tray_in");
        // DOKill first, so a Show during a running Hide takes over instead of both tweens
        // competing; _rectTransform is set in Start, so a call before Start hits a null reference.
        _rectTransform.DOKill();
        _rectTransform.DOAnchorPosX(endPosX, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            if (callback != null)
                callback();
        });
    }

    public void Hide(Action callback = null)
    {
        AudioManager.Instance.PlaySoundEffect("UI/tray_out");
        _rectTransform.DOKill();
        _rectTransform.DOAnchorPosX(startPosX, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            if (callback != null)
                callback();
        });
    }

    public void AddToPlateAndHide(RectTransform transform, Action callback)
    {
        // Reparenting before the tween makes Vector2.zero the tray's own anchor, so the item rides
        // out with the tray; callback runs only after the hide finishes.
        transform.parent = _rectTransform;
        transform.DOAnchorPos(Vector2.zero, 0.5f).OnComplete(() =>
        {
            Hide(callback);
        });
    }
}
