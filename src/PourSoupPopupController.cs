/*
 * Runs the pour-soup popup. On show, the lunchbox plays animations 0, 1 and 2 in a chain, after
 * which a click hint appears and the touch image takes clicks. Four lunchbox clicks are counted:
 * the first three wobble and lower it, each with one second when clicks are off, and the fourth
 * plays animation 4, then closes the popup and reports to the game view controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bone2D;
using UnityEngine.UI;
using DG.Tweening;

public class PourSoupPopupController : BasePopUp 
{
    public RectTransform handTip;
    public RectTransform clickTip;
    public Image touchImage;

    [SpaceAttribute]
    public Armature lunchbox;

    [SpaceAttribute]
    public ParticleSystem doneParticle;

    int _lunchBoxClickCount = 0;

    void Awake()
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

    /// <summary>
    /// Calls callBack once after delay seconds; it has to be started with StartCoroutine.
    /// </summary>
    IEnumerator delayCallFunc(float delay, Action callBack)
    {
        yield return new WaitForSeconds(delay);
        callBack();
    }

    protected override void OnShow()
    {
        base.OnShow();
        ShowLunchbox();
    }

    void ShowLunchbox()
    {
        // Scale and animIndex are set before the chained playback begins.
        lunchbox.transform.localScale = Vector3.one * 100f;
        lunchbox.animIndex = 0f;

        AudioManager.Instance.PlaySoundEffect("Sounds/LV4/pour", 1, 1f);

        lunchbox.PlayAnimationByIndex(0, delegate ()
        {
            lunchbox.PlayAnimationByIndex(1, delegate ()
            {
                lunchbox.PlayAnimationByIndex(2, delegate ()
                {
                    clickTip.gameObject.SetActive(true);
                    touchImage.raycastTarget = true;
                });
            });
        });
    }

    public void OnLunchBoxClick(UITouchScale go)
    {
        clickTip.gameObject.SetActive(false);
        // The count is never reset, so clicks after the fourth do nothing.
        if (++_lunchBoxClickCount <= 4)
        {
            touchImage.raycastTarget = false;
            if (_lunchBoxClickCount < 4)
            {
                StartCoroutine(delayCallFunc(1f, delegate () 
                {
                    touchImage.raycastTarget = true;
                }));
            }

            if (_lunchBoxClickCount == 4)
            {
                lunchbox.PlayAnimationByIndex(4, delegate () 
                {
                    doneParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    OnFinished();
                });
            }
            else
            {
                // Lowers 0.1 units over 1.2s while rotating -10, +20 and -10 degrees, so it ends
                // at its starting angle.
                go.transform.DOMoveY(-0.1f, 1.2f).SetRelative();
                Sequence que = DOTween.Sequence();
                que.Append(go.transform.DORotate(new Vector3(0, 0, -10f), 0.3f).SetRelative());
                que.Append(go.transform.DORotate(new Vector3(0, 0, 20f), 0.6f).SetRelative());
                que.Append(go.transform.DORotate(new Vector3(0, 0, -10f), 0.3f).SetRelative());
                que.Play();
            }
        }
    }

    void OnFinished()
    {
        // The popup closes first, then the controller is notified and given this instance.
        Close();
        MakeFoodPageManager.Instance.gameViewController.OnPourSoupDone(this);
    }

    protected override void OnClose()
    {
        base.OnClose();
    }
}
