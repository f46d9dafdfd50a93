using System.Linq;
using System.Reflection;
using Bone2D;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level6Tests : Scene
{
    BottomText bottom;
    Level6Story story;
    Button skip, next;
    FinishUIController ui;
    Animator anim;

    void Build(int mapLevel, int lines)
    {
        UnlockManager.instance.SetMapLevel(mapLevel);
        Engine.AddScene("MapPage", () => { });
        foreach (string n in new[] { "next0", "next1", "next2", "next3", "next4", "next5", "type", "ahhh", "thought_bubble" }) Clip("Sounds/LV6/" + n, 1);
        Load("Level6", () =>
        {
            RectTransform c = Canvas();
            bottom = Ui<BottomText>("BottomText", c, 0, -300, 600, 100);
            bottom.headIcon = Ui<Image>("Head", bottom.transform);
            bottom.leftText = Ui<Text>("Left", bottom.transform);
            bottom.rightText = Ui<Text>("Right", bottom.transform);
            bottom.btnNext = Ui<Button>("BtnNext", bottom.transform, 400);
            skip = Ui<Button>("SkipBtn", c, 400, 300);
            next = Ui<Button>("Next", c, -300, 0);
            next.gameObject.SetActive(false);
            ui = Go("UI").AddComponent<FinishUIController>();
            ui.btnHome = Ui<RectTransform>("Home", c, -200, 500);
            ui.btnStore = Ui<RectTransform>("Store", c, 0, 500);
            ui.btnMoregame = Ui<RectTransform>("More", c, 200, 500);
            var page = Go("Page").AddComponent<FinishPageManager>();
            page.uiController = ui;
            page.levelfinishParticle = Go("Done").AddComponent<ParticleSystem>();
            var view = Go("View").AddComponent<FinishGameViewController>();
            view.gameObject.SetActive(false);
            page.gameViewController = view;
            story = view.story = Go("Story", view.transform).AddComponent<Level6Story>();
            story.bottomText = bottom;
            story.headIcons = new[] { new Sprite(), new Sprite() };
            story.dialogueCsv = Csv(Enumerable.Range(1, lines).Select(i => (i % 2 + 1) + ",Vo/" + i + ",Line " + i).ToArray());
            for (int i = 1; i <= lines; i++) Clip("Vo/" + i, 1);
            story.storyBg = Go("Bg").AddComponent<SpriteRenderer>();
            story.mainArmature = Go("Armature").AddComponent<Armature>();
            story.mainArmature.anims = new[] { "a0", "a1", "a2" };
            anim = story.mainArmature.animator = story.mainArmature.gameObject.AddComponent<Animator>();
            story.mainArmature.gameObject.SetActive(false);
            story.miaSkeleton = Go("Mia").AddComponent<SkeletonAnimation>();
            story.boySkeleton = Go("Boy").AddComponent<SkeletonAnimation>();
            story.boySkeleton.AnimationName = "wave";
            story.next = next.transform;
            story.nextText = Ui<Text>("NextText", c);
            story.nextBG = Ui<Image>("NextBG", c);
            story.nextBG.gameObject.SetActive(false);
            story.nextDisplay = Ui<RectTransform>("Display", c);
            skip.onClick.AddListener(story.SkipAll);
            next.onClick.AddListener(story.OnNext);
        });
    }

    static bool Playing(string path)
    {
        return AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.name == path && s.isPlaying);
    }

    string Said { get { return bottom.leftText.gameObject.activeSelf ? bottom.leftText.text : bottom.rightText.text; } }

    [Fact]
    public void LockedUntilMapLevel6ThenTheStoryPlaysALinePerNextUntilSkipAll()
    {
        Build(5, 3);
        Engine.Run(1);
        Assert.NotNull(IapPopUp.Instance);
        Assert.False(story.gameObject.activeInHierarchy);
        Build(6, 3);
        Engine.Run(0.5f);
        Assert.Equal("Line 1", Said);
        Assert.True(Playing("Sounds/LV6/thought_bubble"));
        Assert.False(Playing("Sounds/LV6/ahhh"));
        Engine.Run(0.6f);
        Assert.True(Logged("=>Complete: wave"));
        Tap(bottom.btnNext);
        Engine.Run(0.4f);
        Assert.Equal("Line 2", Said);
        Engine.Run(6.5f);
        Assert.True(Playing("Sounds/LV6/ahhh"));
        Assert.Equal(1f, story.storyBg.transform.localPosition.x, 3);
        Tap(skip);
        float t = story.boySkeleton.state.GetCurrent(0).time;
        Engine.Run(0.5f);
        Assert.Equal(t, story.boySkeleton.state.GetCurrent(0).time);
        Assert.False(bottom.gameObject.activeSelf);
        Assert.True(next.gameObject.activeSelf);
    }

    [Fact]
    public void AfterTheLastLineNextPlaysTheTeaserAndRequestsTheChapterAd()
    {
        Build(6, 2);
        Engine.Run(0.5f);
        Tap(bottom.btnNext);
        Engine.Run(0.4f);
        Assert.False(next.gameObject.activeSelf);
        Tap(bottom.btnNext);
        Tap(next);
        var texts = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 6; i++)
        {
            Assert.True(Playing("Sounds/LV6/next" + i));
            Assert.Equal(i > 0, story.nextBG.gameObject.activeSelf && Playing("Sounds/LV6/type"));
            Engine.Run(0.4f);
            string half = story.nextText.text;
            Engine.Run(0.6f);
            if (i > 0)
            {
                texts.Add(story.nextText.text);
                Assert.True(half.Length > 0 && half.Length < texts.Last().Length && texts.Last().StartsWith(half));
                Assert.Equal(-768 * i, story.nextDisplay.anchoredPosition.x, 1);
            }
            Assert.False(Logged("AdsManager.ShowAds"));
            Engine.Run(0.8f);
        }
        Assert.Equal(5, texts.Distinct().Count());
        var own = (string[])typeof(Level6Story).GetField("nextStrings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(story);
        Assert.Equal(own.Last(), texts.Last());
        Assert.False(Playing("Sounds/LV6/type"));
        Assert.True(Logged("AdsManager.ShowAds Chapter5Forward"));
    }

    [Fact]
    public void OneSecondAfterTheAdTheStoryEndsAndTheLevelCompletesToTheMap()
    {
        Build(6, 1);
        Engine.Run(0.5f);
        Tap(skip);
        Tap(next);
        Engine.Run(10.8f);
        Assert.True(Logged("AdsManager.ShowAds"));
        Engine.Run(0.9f);
        Assert.Equal(0, UnlockManager.instance.GetLvCompleteCount());
        Engine.Run(0.2f);
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Tap(next);
        Engine.Run(1.6f);
        Assert.Equal(1, log.Count(l => l.Contains("AdsManager.ShowAds")));
        Assert.NotNull(GameObject.Find("BlockLayer2"));
        Engine.Run(0.2f);
        Assert.Null(GameObject.Find("BlockLayer2"));
        float y = 500;
        for (int i = 0; i < 60 && SceneManager.GetActiveScene().name == "Level6"; i++)
        {
            y = ui.btnStore.anchoredPosition.y;
            Engine.Step(1 / 60f);
        }
        Assert.True(y < 0);
        Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void FromLineTwoTheArmatureReplacesBothSpineCharactersAndPlaysTheLinesAnimation()
    {
        Build(6, 3);
        Engine.Run(0.5f);
        Assert.False(story.mainArmature.gameObject.activeSelf);
        Assert.True(story.boySkeleton.gameObject.activeSelf && story.miaSkeleton.gameObject.activeSelf);
        Tap(bottom.btnNext);
        Engine.Run(0.4f);
        Assert.True(story.mainArmature.gameObject.activeSelf);
        Assert.False(story.boySkeleton.gameObject.activeSelf || story.miaSkeleton.gameObject.activeSelf);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("a1"));
        Tap(bottom.btnNext);
        Engine.Run(0.4f);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("a2"));
        Assert.True(story.mainArmature.gameObject.activeSelf);
    }
}
