/*
 * Runs the soup popup: the player flips a switch, presses the fire button four times to fill the
 * progress indicator, then picks vegetables from an icon bar that slides in. Progress goes out
 * through Messenger events keyed by the popup name "MakeSoupPopup". After the fourth AddFire,
 * percent reaches 1.0, which reveals the second UI and starts the boiling music. Each chosen
 * vegetable replaces an earlier one of the same index in vegetableContainer and sets
 * closeButtonDisplay's index to 1, which OnClose checks before reporting the soup step as done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MakeSoupPopupController : BasePopUp 
{
    public RectTransform secondContent;
    public RectTransform vegetableIcons;

    public RectTransform handTip;

    [SpaceAttribute]
    public RectTransform vegetableContainer;

    public ParticleSystem popParticle;

    public RectTransform secondUI;
    public UIPolygon addFireButton;
    public RectTransform handClick;

    public DisplaySpriteFrames closeButtonDisplay;

    public ProgressIndicator progress;

    float percent = 0;

    void Awake()
    {
        // The icons stay hidden until the fire is full; ShowSecondBar activates them.
        vegetableIcons.gameObject.SetActive(false);
    }

    protected override void OnUnlockContents()
    {
        this.UnlockToolIcons(vegetableIcons);
    }

    protected override IEnumerator Start()
    {
        // checkViewLoaded is set before delegating, and the base Start enumerator is returned as
        // this coroutine.
        checkViewLoaded = MakeFoodPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        handClick.gameObject.SetActive(true);
    }

    void ShowSecondUI()
    {
        secondUI.gameObject.SetActive(true);
        ShowSecondBar(vegetableIcons);
    }

    public void OnSwitchButtonClick(Image btn)
    {
        handClick.gameObject.SetActive(false);
        // The switch accepts only one click. After it, the fire button becomes clickable and the
        // hand hint moves next to it, offset 0.2 world units up and right.
        btn.raycastTarget = false;
        btn.DOFade(1f, 0.5f);

        Messenger.DispatchEvent<string>("event_show_progress_indicator", "MakeSoupPopup");

        addFireButton.raycastTarget = true;
        handClick.gameObject.SetActive(true);
        handClick.transform.position = addFireButton.transform.position + new Vector3(0.2f, 0.2f, 0f);
    }

    public void OnAddFire(UIPolygon po)
    {
        handClick.gameObject.SetActive(false);
        StartCoroutine(AddFire());
    }

    /// <summary>
    /// Each run adds 0.25, so the fourth press reaches 1.0 and passes the 0.99 check. The button
    /// stays disabled during the 0.5s wait, which blocks repeated presses, and it is re-enabled
    /// only while progress is still incomplete.
    /// </summary>
    IEnumerator AddFire()
    {
        addFireButton.raycastTarget = false;
        percent += 0.25f;

        Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", "MakeSoupPopup", percent);

        yield return new WaitForSeconds(0.5f);
        if (percent > 0.99f)
        {
            ShowSecondUI();
            popParticle.Play();
            AudioManager.Instance.PlayMusic("Sounds/LV4/boil", 1, true);
        }
        else
        {
            addFireButton.raycastTarget = true;
        }
    }

    public void OnAddVegetable(GameObject go)
    {
        // The index is 1-based from the icon's position among its siblings: the third icon gives
        // vegetable_3 and loads vegetables_3.png.
        int index = DisplayGameObjects.GetIndexInParent(go) + 1;

        string createdName = "vegetable_" + index;
        Transform created = vegetableContainer.Find(createdName);
        // Choosing the same vegetable again destroys the earlier instance, so copies do not stack.
        if (created)
            Destroy(created.gameObject);

        GameObject newGo = new GameObject(createdName);
        newGo.AddComponent<Image>();
        Image image = newGo.GetComponent<Image>();
        // The image stays clear until the sprite has loaded, then fades to white over 0.5s.
        image.color = Color.clear;
        image.transform.parent = vegetableContainer;
        image.rectTransform.anchoredPosition = Vector3.zero;
        image.transform.localScale = Vector3.one;

        string spritePath = "Level4/vegetables/vegetables_" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, spritePath, delegate(Sprite spr) 
        {
            image.sprite = spr;
            image.SetNativeSize();
            image.DOColor(Color.white, 0.5f);
        }));

        // OnClose checks for display index 1 before reporting the soup done; the close button also
        // pulses to 1.1x scale and back.
        closeButtonDisplay.displayIndex = 1;
        closeButtonDisplay.transform.DOScale(Vector3.one * 1.1f, 0.2f).OnComplete(delegate ()
        {
            closeButtonDisplay.transform.DOScale(Vector3.one, 0.2f);
        });
    }

    public void ShowSecondBar(RectTransform bar)
    {
        ClearSecondBarContent();

        bar.gameObject.SetActive(true);
        bar.SetParent(this.secondContent);
        bar.localScale = Vector3.one;
        // The group starts 30% of its width to the right, for example x 30 for a width of 100,
        // then eases to x 0.
        bar.anchoredPosition = new Vector2(bar.sizeDelta.x * 0.3f, 0);

        secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
        secondContent.anchoredPosition = Vector2.zero;
        bar.DOKill(false);
        bar.DOAnchorPosX(0, 1).SetDelay(0.1f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Moves the first child under this popup, parks it at (2000, 2000) and hides it.
    /// </summary>
    void ClearSecondBarContent()
    {
        if (secondContent.childCount > 0)
        {
            var child = secondContent.GetChild(0) as RectTransform;
            child.SetParent(this.transform);
            child.anchoredPosition = new Vector2(2000, 2000);
            child.gameObject.SetActive(false);
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        GamePageManager.gamePageInstance.ResetSoundRandCount();
        // The boil music is stopped on every close, whether it started or not.
        AudioManager.Instance.StopMusicByPath("Sounds/LV4/boil");
        if (closeButtonDisplay.displayIndex == 1)
        {
            MakeFoodPageManager.Instance.gameViewController.OnMakeSoupDone();
        }
    }
}
