using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The start's pages, built as the example builds them.
public class StartTests : Scene
{
    static void Open(string scene)
    {
        StartScenes.Register();
        SceneManager.LoadScene(scene);
        Engine.Step(1f / 60f);
    }

    static string Active { get { return SceneManager.GetActiveScene().name; } }
    static Transform Find(string name) { return GameObject.Find(name).transform; }
    static bool Playing(string path) { return AudioManager.Instance.transform.Cast<Transform>().Any(t => t.name == path); }

    [Fact]
    public void LaunchChoosesTheIosIdsAppliesTheAudioAndOpensHomeAfterTwoSeconds()
    {
        PlayerPrefs.SetInt("audio", 0);
        StartScenes.Register();
        Load("LaunchPage", () =>
        {
            var launch = Go("Launch").AddComponent<LaunchPageManager>();
            launch.ios_all_level = " ios.levels ";
            launch.gp_all_level = "gp.levels";
        });
        Engine.Run(0.5f);
        Assert.Equal("ios.levels", UnlockManager.all_level);
        Assert.True(PlayerPrefs.HasKey("mapLevel"));
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("HomePage", Active);
        Engine.Run(1.5f);
        Assert.True(Loading.current != null);
        Engine.Run(0.5f);
        Assert.True(Loading.current == null);
    }

    [Fact]
    public void HomePlayButtonWaitsForTheIntroThenPulsesAndPlays()
    {
        Clip("Sounds/Home/play", 1);
        Open("HomePage");
        Transform play = Find("BtnPlay");
        Tap(play);
        Assert.True(Loading.current == null);
        Assert.Equal(Vector3.zero, play.localScale);
        Engine.Run(11);
        Assert.True(Find("Logo").gameObject.activeSelf);
        Assert.Equal(Vector3.one, Find("BtnReset").localScale);
        Assert.NotEqual(Vector3.one, play.localScale);
        Assert.True(Playing("Sounds/LV1/raining"));
        Tap(play);
        Assert.True(Playing("Sounds/Home/play"));
        Assert.True(play.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.False(Playing("Sounds/LV1/raining"));
        Assert.True(Logged("AdsManager.ShowAds Interstitial_Video"));
        Engine.Run(2);
        Assert.Equal("StoryPage", Active);
    }

    [Fact]
    public void HomeResetAsksAndOnlyYesResetsTheMap()
    {
        UnlockManager.instance.SetMapLevel(4);
        Open("HomePage");
        Engine.Run(10);
        Tap(Find("BtnReset"));
        Assert.Equal("Reset all progress?", ConfirmPopUpController.instance.txtInfo.text);
        Tap(Find("ConfirmPopUp/No"));
        Assert.Equal(4, UnlockManager.instance.GetUnlockMapLevel());
        Tap(Find("BtnReset"));
        Tap(Find("ConfirmPopUp/Yes"));
        Assert.Equal(1, UnlockManager.instance.GetUnlockMapLevel());
        Assert.True(ConfirmPopUpController.instance == null);
    }

    [Fact]
    public void HomeRatePrivacyAndEscapeToQuit()
    {
        Open("HomePage");
        Engine.Run(10);
        Tap(Find("BtnRateUs"));
        Assert.True(Object.FindObjectOfType<RateUsPopUp>() != null);
        Tap(Find("BtnPrivacy"));
        Assert.True(Logged("Application.OpenURL https://example.org/privacy"));
        Engine.PressKey(KeyCode.Escape);
        Engine.Run(0.1f);
        ConfirmPopUpController prompt = ConfirmPopUpController.instance;
        Engine.PressKey(KeyCode.Escape);
        Engine.Run(0.1f);
        Assert.Single(Object.FindObjectsOfType<ConfirmPopUpController>());
        Tap(prompt.transform.Find("Yes"));
        Assert.True(Logged("Application.Quit"));
    }

    [Fact]
    public void LogoSquashesAndCannotRestartUntilItEnds()
    {
        Open("HomePage");
        Transform logo = Object.FindObjectOfType<HomePageManager>().logo.transform;
        logo.gameObject.SetActive(true);
        Engine.Step(1f / 60f);
        Tap(logo);
        Engine.Run(0.1f);
        Vector3 squash = logo.localScale;
        Assert.True(squash.x > 1 && squash.y < 1);
        Tap(logo);
        Assert.True(logo.localScale.x < squash.x);
        Engine.Run(0.4f);
        Assert.Equal(Vector3.one, logo.localScale);
        Assert.True(logo.GetComponent<LogoController>().enabled);
    }

    [Fact]
    public void StoryTypesEachLineWithItsVoiceThenOpensTheMap()
    {
        Clip("Vo/story1", 1);
        Clip("Vo/story2", 1);
        Open("StoryPage");
        Text text = Find("Text").GetComponent<Text>();
        Engine.Run(1);
        Assert.Equal("Mia is a mermaid.", text.text);
        Engine.Run(1.9f);
        Assert.Equal("She goes to school on land.", text.text);
        Engine.Run(2);
        Assert.Equal("MapPage", Active);
    }

    [Fact]
    public void StorySkipGoesToTheMapAtOnce()
    {
        Open("StoryPage");
        Tap(Find("SkipBtn"));
        Engine.Run(0.5f);
        Assert.Equal("MapPage", Active);
    }

    static void OpenMap(int mapLevel, int currentLv)
    {
        UnlockManager.instance.SetMapLevel(mapLevel);
        UnlockManager.currentLv = currentLv;
        Open("MapPage");
        Engine.Run(3);
    }

    [Fact]
    public void MapUnlocksNodesUpToTheMapLevelAndTheCurrentOneLoads()
    {
        OpenMap(3, 3);
        Assert.Equal(Find("L3/Stand").position, Find("Sign").position);
        Assert.Equal("current", Find("L3").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("unlocked", Find("L2").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("gray", Find("L4").GetComponent<SpriteRenderer>().sprite.name);
        Tap(Find("L4"));
        Assert.True(Loading.current == null);
        Tap(Find("L3"));
        Engine.Run(1.5f);
        Assert.Equal("Level3", Active);
    }

    [Fact]
    public void MapWalksTheSignNodeByNodeAndSavesTheLevel()
    {
        OpenMap(3, 3);
        Tap(Find("L1"));
        float nearest = float.MaxValue;
        for (int i = 0; i < 180; i++)
        {
            Engine.Step(1f / 60f);
            if (Active == "MapPage") nearest = Mathf.Min(nearest, Vector3.Distance(Find("L2/Stand").position, Find("Sign").position));
        }
        Assert.True(nearest < 0.01f);
        Engine.Run(2);
        Assert.Equal("Level1", Active);
        Assert.Equal(1, UnlockManager.currentLv);
    }

    [Fact]
    public void MapRevealsAJustUnlockedLevelAndUnlocksAllOnTheEvent()
    {
        BasePageManager.sharedData["UnlockedMap"] = 2;
        UnlockManager.instance.SetMapLevel(2);
        Open("MapPage");
        Assert.False(Find("L2").GetComponent<Collider2D>().enabled);
        Engine.Run(2);
        Assert.True(Find("L2").GetComponent<Collider2D>().enabled);
        Assert.True(Vector3.Distance(Find("L2/Particle").position, Find("TogetherParticle").position) < 0.3f);
        Assert.True(Find("TogetherParticle").GetComponent<ParticleSystem>().isPlaying);
        UnlockManager.instance.SetMapLevel(6);
        Messenger.DispatchEvent("event_unlock_level");
        Assert.True(Find("L6").GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void MapAsksForARatingEveryThirdCompletionUntilRated()
    {
        for (int i = 0; i < 3; i++) UnlockManager.instance.SaveLvCompleteCount();
        OpenMap(1, 1);
        RateUsPopUp popup = Object.FindObjectOfType<RateUsPopUp>();
        Tap(popup.transform.Find("Rate"));
        Assert.True(UnlockManager.instance.GetRateused());
        OpenMap(1, 1);
        Assert.True(Object.FindObjectOfType<RateUsPopUp>() == null);
    }

    [Fact]
    public void MapSoundToggleMutesAndSaves()
    {
        OpenMap(1, 1);
        Tap(Find("BtnSound"));
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("audio", 1));
        Tap(Find("BtnSound"));
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("audio", 1));
    }
}
