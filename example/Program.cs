// The start: plays the engine's part. It builds the launch, home, story and map scenes as the
// Unity editor would have them (blank art), loads LaunchPage, steps frames, taps Play, lets the
// story run and taps level 1 on the map, printing the scenes it passes through and the game's log.
using System;
using System.IO;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each builder registered here runs when the engine loads that scene by name, and it recreates the
/// objects and public fields that the scene's manager reads, so the managers run as they would on
/// an edited scene.
/// </summary>
public static class StartScenes
{
    /// <summary>
    /// SetParent with false keeps local values, so x and y are local to the parent, or world values
    /// when parent is null.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    // A UI element on a canvas scaled to pixels, with a graphic and a component T.
    static T Ui<T>(string name, Transform parent, float x, float y, float w = 120, float h = 120) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        // A GameObject can hold only one Graphic, so the placeholder Image is added only when T is
        // not itself a Graphic such as Text or RawImage.
        if (!typeof(Graphic).IsAssignableFrom(typeof(T))) go.AddComponent<Image>();
        // The RectTransform is created with the object and cannot be added a second time, so for T
        // = RectTransform the existing one is returned.
        return typeof(T) == typeof(RectTransform) ? (T)(Component)rt : go.AddComponent<T>();
    }

    /// <summary>
    /// The 0.01 scale makes UI pixels into world units, so a child at anchoredPosition 420 sits 4.2
    /// units from the canvas origin.
    /// </summary>
    static Transform Canvas()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.transform.localScale = Vector3.one * 0.01f;
        return canvas.transform;
    }

    // Stands for the top edge of the screen that the top buttons are anchored to.
    static Transform TopEdge(Transform canvas)
    {
        var top = new GameObject("Top", typeof(RectTransform));
        top.transform.SetParent(canvas, false);
        // At 384 pixels under a 0.01 canvas this lies 3.84 world units up, so a child at y = 100
        // ends up at 4.84.
        top.transform.localPosition = new Vector3(0, 384);
        return top.transform;
    }

    static RawImage HomeButton(string name, Transform canvas, float x, float y, UnityEngine.Events.UnityAction onClick)
    {
        // The RawImage is the button's graphic, and the UIEffect and the Button wired to onClick
        // share its object.
        RawImage button = Ui<RawImage>(name, canvas, x, y);
        button.gameObject.AddComponent<UIEffect>();
        button.gameObject.AddComponent<Button>().onClick.AddListener(onClick);
        return button;
    }

    public static void Register()
    {
        // This must run before the first LoadScene, because scenes and resources are looked up by
        // the names registered here. StreamingAssets is resolved beside the running executable.
        Engine.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Engine.AddScene("LaunchPage", () => Go("LaunchPageManager").AddComponent<LaunchPageManager>());
        Engine.AddScene("HomePage", BuildHome);
        Engine.AddScene("StoryPage", BuildStory);
        Engine.AddScene("MapPage", BuildMap);
        // The levels are not built here; the map's tap shows which one it loads.
        for (int i = 1; i <= 6; i++) Engine.AddScene("Level" + i, () => { });
        // This popup is registered as a resource under the name BasePopUp.Show passes to
        // Resources.Load, and its 0.01 scale matches the pixel-sized canvases.
        var rate = new GameObject("RateUsPopUp", typeof(RectTransform));
        rate.transform.localScale = Vector3.one * 0.01f;
        RateUsPopUp popup = rate.AddComponent<RateUsPopUp>();
        popup.storeUrl = "https://example.org/store";
        Ui<Button>("Rate", rate.transform, 0, 0).onClick.AddListener(popup.OnClickRate);
        Engine.AddResource("RateUsPopUp", rate);
    }

    static void BuildHome()
    {
        var home = Go("HomePageManager").AddComponent<HomePageManager>();
        Transform canvas = Canvas();
        home.btnPrivacy = HomeButton("BtnPrivacy", canvas, -420, 300, home.OnClickPrivacy);
        home.btnRateUs = HomeButton("BtnRateUs", canvas, -280, 300, home.OnClickRateus);
        // Store and More get empty click actions, so tapping them does nothing here.
        home.btnStore = HomeButton("BtnStore", canvas, 280, 300, () => { });
        home.btnReset = HomeButton("BtnReset", canvas, 420, 300, home.OnClickReset);
        home.btnMore = HomeButton("BtnMore", canvas, 420, -300, () => { });
        // Play is built apart from the other top buttons, with no UIEffect. Main polls the enabled
        // flag of the Button added on the next line before it taps.
        home.btnPlay = Ui<RawImage>("BtnPlay", canvas, 0, -200, 240, 240);
        home.btnPlay.gameObject.AddComponent<Button>().onClick.AddListener(home.OnClickPlay);
        Go("PlayParticle", home.btnPlay.transform).AddComponent<ParticleSystem>();
        home.androidPrivacyUrl = "https://example.org/privacy";
        home.bg = Go("Bg").AddComponent<SpriteRenderer>();
        home.logo = Ui<LogoController>("Logo", canvas, 0, 150, 400, 200).gameObject;
        home.logo.SetActive(false);
        home.animation = Go("Mia").AddComponent<SkeletonAnimation>();
        home.animation.AnimationName = "1Start";
    }

    static void BuildStory()
    {
        // The summary panel is its own pixel-scaled root. Its children Mask, TextBG with Text and
        // Display, and NextBG are created under these exact names and parents.
        var summary = new GameObject("Summary", typeof(RectTransform)).AddComponent<SummaryDisplayUI>();
        summary.transform.localScale = Vector3.one * 0.01f;
        summary.soundPath = "Vo/story";
        summary.typeSoundPath = "Sounds/LV6/type";
        summary.displayStrings = new[] { "Mia is a mermaid.", "She goes to school on land." };
        Ui<RectTransform>("Mask", summary.transform, 0, 0).gameObject.SetActive(false);
        Transform textBG = Ui<RectTransform>("TextBG", summary.transform, 0, -250, 900, 160);
        Ui<Text>("Text", textBG, 0, 0, 900, 160);
        Ui<RectTransform>("Display", textBG, 0, 0);
        Ui<Image>("NextBG", summary.transform, 0, 0);
        var story = Go("StoryPageManager").AddComponent<StoryPageManager>();
        story.summary = summary;
        // Skip sits on a separate canvas at pixel (450, 330), which is world (4.5, 3.3).
        Ui<Button>("SkipBtn", Canvas(), 450, 330).onClick.AddListener(story.OnClickSkip);
    }

    static void BuildMap()
    {
        var map = Go("MapPageManager").AddComponent<MapPageManager>();
        // This single StreamingAssets sprite is read by BasePageManager's WWW branch, and the
        // map's PreLoadComplete waits for it.
        map.preLoadTextures = new[] { new Asset { path = "MapPage/bg.jpg", folder = AssetPath.StreamingAssets, type = AssetType.Sprite } };
        map.togetherParticle = Go("TogetherParticle").AddComponent<ParticleSystem>();
        var view = Go("MapView").AddComponent<MapPageViewController>();
        map.viewController = view;
        view.container = Go("Container").transform;
        view.bg = Go("Bg", view.container).AddComponent<SpriteRenderer>();
        view.roadLvs = Go("RoadLvs", view.container).transform;
        view.mapStatusGray = new Sprite { name = "gray" };
        view.mapStatusUnlocked = new Sprite { name = "unlocked" };
        view.mapStatusCurrent = new Sprite { name = "current" };
        view.mapStatusClick = new Sprite { name = "click" };
        for (int i = 1; i <= 6; i++)
        {
            // x = -4.5 + 1.8·(i − 1) runs -4.5, -2.7, -0.9, 0.9, 2.7, 4.5, and y alternates -1 for
            // odd and +1 for even, so L1 sits at (-4.5, -1), where Main taps.
            GameObject node = Go("L" + i, view.roadLvs, -4.5f + 1.8f * i - 1.8f, i % 2 == 0 ? 1 : -1);
            node.AddComponent<SpriteRenderer>().sprite = view.mapStatusGray;
            // Every node starts gray with its collider switched off.
            node.AddComponent<BoxCollider2D>().enabled = false;
            Go("Particle", node.transform);
            Go("Stand", node.transform, 0, 0.6f);
        }
        view.sign = Go("Sign").transform;
        Go("Input").AddComponent<SpriteLayerInputManager>().receiver = view.gameObject;
        var ui = Go("MapUI").AddComponent<MapUIController>();
        map.uiController = ui;
        // The top buttons hang from the screen's top edge, so y = 100 is 100 pixels above it.
        Transform top = TopEdge(Canvas());
        ui.btnSound = Ui<Toggle>("BtnSound", top, 400, 100);
        ui.btnHome = Ui<RectTransform>("BtnHome", top, -450, 100);
        ui.btnMoregame = Ui<RectTransform>("BtnMore", top, 250, 100);
        ui.btnStore = Ui<RectTransform>("BtnStore", top, 100, 100);
    }
}

public static class Program
{
    /// <summary>
    /// This starts empty, so the first Step always prints the first active scene.
    /// </summary>
    static string s_Scene = "";

    /// <summary>
    /// Each call advances one 60 Hz frame and prints the active scene only when its name differs
    /// from the last one printed.
    /// </summary>
    static void Step()
    {
        Engine.Step(1f / 60f);
        string scene = SceneManager.GetActiveScene().name;
        if (scene != s_Scene) Console.WriteLine("== scene " + (s_Scene = scene));
    }

    /// <summary>
    /// This steps about seconds × 60 frames, so 20 s is about 1200, and stops early once done
    /// holds. done is asked again after the loop, so a condition met on the last frame still
    /// counts. With () =&gt; false it simply waits the whole time.
    /// </summary>
    static bool RunUntil(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) Step();
        return done();
    }

    static void Tap(Vector3 world)
    {
        Console.WriteLine("== tap " + world);
        // The pointer events take screen coordinates, so the world point is projected through the
        // main camera first.
        Vector2 screen = Camera.main.WorldToScreenPoint(world);
        Engine.PointerDown(screen);
        Engine.PointerUp(screen);
        // About 0.1 s of frames run so the click's handlers take effect before the caller looks
        // again.
        RunUntil(() => false, 0.1f);
    }

    /// <summary>
    /// The exit code is 0 only if Level1 becomes active, and 1 if any wait runs out first.
    /// </summary>
    public static int Main()
    {
        StartScenes.Register();
        SceneManager.LoadScene("LaunchPage");
        // With ?. a missing BtnPlay yields null, and null == true is false, so the wait continues
        // instead of throwing.
        if (!RunUntil(() => GameObject.Find("BtnPlay")?.GetComponent<Button>().enabled == true, 20)) return 1;
        Tap(GameObject.Find("BtnPlay").transform.position);
        if (!RunUntil(() => s_Scene == "MapPage", 20)) return 1;
        // The tap on L1 comes only after three more seconds of frames on the map.
        RunUntil(() => false, 3);
        Tap(GameObject.Find("L1").transform.position);
        return RunUntil(() => s_Scene == "Level1", 10) ? 0 : 1;
    }
}
