/*
 * Runs the home screen. Init hides the play button and blocks it, and once the loading screen is
 * removed, ShowAnim plays the intro animation, the wind and rain sounds and the logo. It then
 * fades in the side buttons and scales in the play button before enabling it and starting a
 * looping pulse. The click handlers open the story scene with an interstitial ad, confirm a
 * progress reset, open the rate popup or open the platform's privacy page. Update offers a quit
 * confirmation on Escape.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HomePageManager : GamePageManager
{

    [Space]
    public RawImage btnPrivacy;
    [Space]
    public RawImage btnRateUs;
    [Space]
    public RawImage btnPlay;
    [Space]
    public RawImage btnStore;
    [Space]
    public RawImage btnReset;
    [Space]
    public RawImage btnMore;

    public SpriteRenderer bg;

    public string iosPrivacyUrl;
    public string androidPrivacyUrl;

    public GameObject logo;

    Texture m_logoTex;
    Texture m_cacheStartpageTex;

    bool loaded;

    public Spine.Unity.SkeletonAnimation animation;

    protected override void Init()
    {
        // Scale zero keeps the play button invisible until ShowAnim scales it in, and disabling
        // the Button stops taps before then.
        btnPlay.transform.localScale = Vector3.zero;
        btnPlay.GetComponent<Button>().enabled = false;
    }

    public void SetAnchorPosOffset(RectTransform rt, Vector2 offset)
    {
        // Adds offset to the current anchored position, e.g. (10,0) plus (5,-2) gives (15,-2).
        Vector2 pos = rt.anchoredPosition;
        pos += offset;
        rt.anchoredPosition = pos;
    }

    public void displayTextures()
    {
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
        displayTextures();
    }

    protected override void OnLoadingRemoved()
    {
        StartCoroutine(ShowAnim());
    }

    IEnumerator ShowAnim()
    {
        // Queues the standby loop on track 0 behind the current entry, with a 5.3 second delay.
        animation.state.AddAnimation(0, "2Standby", true, 5.3f);
        yield return new WaitForSeconds(1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Home/wind", 1f, 0f);
        yield return new WaitForSeconds(1f);
        AudioManager.Instance.PlayMusic("Sounds/LV1/raining", 1f, true, false);
        yield return new WaitForSeconds(3f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Home/logo", 1.0f, 1f);
        logo.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(3.5f);
        btnPrivacy.GetComponent<UIEffect>().show();
        btnReset.GetComponent<UIEffect>().show();
        btnRateUs.GetComponent<UIEffect>().show();
        btnStore.GetComponent<UIEffect>().show();
        btnMore.GetComponent<UIEffect>().show();
        yield return new WaitForSeconds(1.5f);
        // Yielding the tween's completion holds the coroutine until the scale-in ends, so the
        // button is enabled only once it is fully shown.
        yield return btnPlay.transform.DOScale(Vector3.one * 1f, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
        btnPlay.GetComponent<Button>().enabled = true;
        // The infinite yoyo loop pulses the button between scale 1 and 1.1, 0.8 seconds each way.
        btnPlay.transform.DOScale(Vector3.one * 1.1f, 0.8f).SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    public void OnClickPlay()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Home/play",1f,0);
        btnPlay.GetComponentInChildren<ParticleSystem>().Play();
        Loading.Create("StoryPage", 1.2f);
        // The rain music that ShowAnim started is stopped by its path when leaving for StoryPage.
        AudioManager.Instance.StopMusicByPath("Sounds/LV1/raining");
        AdsManager.Instance.ShowAds(AdType.Interstitial_Video);
    }
    public void OnClickReset()
    {
        ConfirmPopUpController popup = ConfirmPopUpController.CreateAlert();
        // Makes this popup's info text 5 points larger than the alert's default.
        popup.txtInfo.fontSize = popup.txtInfo.fontSize + 5;
        popup.Show("Reset all progress?", obj => {
            if (obj)
            {
                UnlockManager.instance.ResetMapLevel();
            }
        });


    }
    public void OnClickRateus()
    {
        BasePopUp.Show<RateUsPopUp>("RateUsPopUp", null);
    }
    public void OnClickPrivacy()
    {
        Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? iosPrivacyUrl : androidPrivacyUrl);
    }

    void OnDisable()
    {
    }

    void Update()
    {
        // The checks skip Escape during a loading transition and while a confirm popup exists, so
        // repeated presses cannot stack quit popups.
        if (Loading.current==null&&Input.GetKeyDown(KeyCode.Escape) && ConfirmPopUpController.instance == null)
        {
            ConfirmPopUpController popup = ConfirmPopUpController.CreateAlert();
            popup.Show("Are you sure you want to quit this game?", result =>
            {
                if (result)
                {
                    PluginManager.Instance.QuitGame();
                }
            });
        }
    }
}
