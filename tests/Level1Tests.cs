/*
 * Tests for the first makeup level that build its objects in code, register popup prefabs as
 * resources and load the "Level1" scene. They then drive play through simulated taps, drags, rubs
 * and timed waits, and check the resulting state. Build registers the prefabs and hands Level to
 * Load as the setup step; Level stores the view controller, UI controller, tools and story in
 * fields the tests read. Start skips the story so a test begins at the tool bar. Upto replays
 * earlier tools in order, because later tools stay locked until earlier ones complete. The
 * progress field mirrors the progress indicator messages.
 */
using System;
using System.IO;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class Level1Tests : Scene
{
    // What an EventTrigger on a collider does in the editor.
    class Press : MonoBehaviour, IPointerDownHandler
    {
        public UnityEvent down = new UnityEvent();
        /// <summary>
        /// Forwards a pointer press to the down listeners; the mermaid test wires it to
        /// OnBodyTouchBegin.
        /// </summary>
        public void OnPointerDown(PointerEventData e) { down.Invoke(); }
    }

    MakeupGameViewController v;
    MakeupUIController ui;
    Level1Story story;
    UIToolCompleteCheck[] tools;
    CollisionTriggerTool comb;
    Slot d1, d2, hair;
    Transform target;
    Button skip;
    /// <summary>
    /// Last value sent on "event_set_progress_indicator_progress", written by the listener that
    /// Start adds; it stays 0 in tests that skip Start.
    /// </summary>
    float progress;

    /// <summary>
    /// Advances simulated time, so animations, tweens and delayed calls can run between steps.
    /// </summary>
    static void Wait(float s) { Engine.Run(s); }
    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, and the .transform access
    /// then throws, so a test fails fast on a wrong name.
    /// </summary>
    static Transform F(string n) { return GameObject.Find(n).transform; }
    static void Tap(string n) { Tap(F(n)); }
    static Slot Sl(string n) { return F(n).GetComponent<Slot>(); }
    static Vector3 P(Component c) { return c.transform.position; }
    static bool On(Component c) { return c.gameObject.activeSelf; }
    static bool Is(Animator a, string s) { return a.GetCurrentAnimatorStateInfo(0).IsName(s); }
    static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }
    static T Add<T>(string n, Transform p = null, float x = 0, float y = 0) where T : Component { return Go(n, p, x, y).AddComponent<T>(); }
    static Slot Spot(string n, Transform p, float x, float y) { return Box(n, p, x, y).gameObject.AddComponent<Slot>(); }
    /// <summary>
    /// Confirms the open confirmation popup; a clear button must have shown it first, or instance
    /// is null.
    /// </summary>
    static void Yes() { Tap(ConfirmPopUpController.instance.transform.Find("Yes")); }

    static Armature Arm(string n, Transform p, params string[] anims)
    {
        var a = Add<Armature>(n, p);
        // The Animator starts with no states; callers add the timed states that their test checks
        // with Is.
        a.anims = anims; a.animator = a.gameObject.AddComponent<Animator>();
        return a;
    }

    static Button Btn(string n, Transform p, float x, float y, UnityAction a)
    {
        var b = Ui<Button>(n, p, x, y);
        b.onClick.AddListener(a);
        return b;
    }

    /// <summary>
    /// x is pre-incremented, so the first icon sits 120 right of the start: Icons(bar, 0, ...) with
    /// three names gives x 120, 240 and 360. Each sprite is named after its icon so tests can match
    /// chosen sprites by name.
    /// </summary>
    static void Icons(Transform bar, float x, UnityAction<GameObject> a, params string[] icons)
    {
        foreach (string n in icons)
        {
            var icon = Ui<ToolIconButton>(n, bar, x += 120);
            icon.onClick.AddListener(a);
            Ui<Image>("Icon", icon.transform).sprite = new Sprite { name = n };
        }
    }

    static RectTransform Bar(string n, Transform p, UnityAction<GameObject> a, params string[] icons)
    {
        var b = Ui<RectTransform>(n, p);
        Icons(b, 0, a, icons);
        // Bars start hidden; the controllers show them when a tool needs a choice.
        b.gameObject.SetActive(false);
        return b;
    }

    static CollisionTriggerTool Tool(string n, Transform p, float x, float y, params Collider2D[] cols)
    {
        // triggerPos is the tool itself, so hover tests use the dragged tool's own position
        // against the listed colliders.
        var d = Ui<UGUIDrag>(n, p, x, y); d.triggerPos = d.transform;
        var t = d.gameObject.AddComponent<CollisionTriggerTool>(); t.colliders = cols;
        return t;
    }

    static RectTransform PCanvas(Component popup)
    {
        var c = Canvas("C" + popup.name);
        // Passing false to SetParent keeps local values; sorting order 10 draws the popup UI above
        // canvases with a lower order.
        c.SetParent(popup.transform, false); c.GetComponent<Canvas>().sortingOrder = 10;
        return c;
    }

    void Png(params string[] files)
    {
        // Points the streaming assets root at a temp folder so the level's PNG loads under
        // "Level1/<name>.png" find files. Every file gets the same fixed bytes; tests only check
        // the loaded sprite names.
        Engine.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "level1");
        foreach (string f in files)
        {
            string p = Path.Combine(Engine.streamingAssetsPath, "Level1", f + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllBytes(p, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAU"));
        }
    }

    void Build(Action more, params string[] csv)
    {
        // Prefabs are registered before Load, so the level can create popups, stars, fly items and
        // the present popup by resource name.
        MakeupPrefab(); ShoesPrefab(); Engine.AddResource("StarAnimImage", Go("Star"));
        Engine.AddResource("FlyItem", Add<SpriteRenderer>("Fly").gameObject);
        Engine.AddResource("PresentPopup", Add<PresentPopupController>("Present").gameObject);
        // Level runs as the scene's setup, and the optional action runs at its end.
        Load("Level1", () => Level(more, csv));
    }

    void Level(Action more, string[] csv)
    {
        var pm = Add<MakeupPageManager>("PM");
        // One particle system fills all three particle fields.
        pm.quanpingParticle = pm.quanpingsmallParticle = pm.levelfinishParticle = Add<ParticleSystem>("P");
        v = pm.gameViewController = Add<MakeupGameViewController>("View");
        v.container = Go("Box").transform;
        var m = (v.mainArmature = Arm("Mia", v.container)).transform;
        // Mia starts hidden and off to the right at x 8.68; the story test expects her to appear
        // and settle at x 1.
        m.localPosition = new Vector3(8.68f, 0); m.gameObject.SetActive(false);
        // The "T" box is the drop target for tools 1 to 4; its empty "c" child comes first under
        // it.
        target = Box("T", m, 0, -0.5f).transform; Go("c", target);
        var s = Go("slots", m).transform;
        // Slot names are kept exactly as written because tests look them up by name with Sl.
        foreach (var n in "Mhiar2,eye shadow_2,eyelash_2,Mbrow4_2,make up,Mmouse5,Hair".Split(',')) Add<Slot>(n, s);
        // Three renderers under "Mmouse5"; the makeup test expects child 2 to receive the chosen
        // lipstick sprite.
        for (int i = 0; i < 3; i++) Add<SpriteRenderer>("m" + i, s.Find("Mmouse5"));
        v.hairParent = s.Find("Hair").gameObject; Go("h0", v.hairParent.transform);
        var h1 = Go("h1", v.hairParent.transform).transform;
        // Each hair piece gets three empty frames; choosing "hair1" should set every piece to
        // frame 1.
        for (int i = 0; i < 2; i++) Add<DisplaySpriteFrames>("p" + i, h1).frames = new Sprite[3];
        v.umbrellaFront = Add<Slot>("UF", s); v.umbrellaBack = Add<Slot>("UB", s);
        // D1 and D2 are the dirt spots for tool 0, and "Mhair" is the comb's target.
        d1 = Spot("D1", s, 0, 1); d2 = Spot("D2", s, 0.8f, 1); hair = Spot("Mhair", s, 0, 2.2f);
        v.shoes = Go("Shoes").transform; v.shoes.gameObject.SetActive(false);
        v.shoesPainter = v.shoes.gameObject.AddComponent<RenderTexturePainter>();
        v.shoesContainer = Go("SC", v.shoes).transform; v.shoesPattern = Add<SpriteRenderer>("SP", v.shoes);

        var c = Canvas(); c.position = new Vector3(-4, 0, 0);
        ui = pm.uiController = c.gameObject.AddComponent<MakeupUIController>();
        ui.btnHome = ui.btnStore = ui.btnMoregame = Ui<RectTransform>("Btns", c);
        var b1 = ui.firstBar = Ui<RectTransform>("Bar1", c, -90, 0);
        tools = v.tools = new UIToolCompleteCheck[5];
        for (int i = 0; i < 5; i++)
        {
            // Tool 0 hovers both dirt spots; the others hover the target box. The y positions run
            // 250, 130, 10, -110 and -230.
            var t = i == 0 ? Tool("T0", b1, 0, 250, d1.GetComponent<Collider2D>(), d2.GetComponent<Collider2D>())
                : Tool("T" + i, b1, 0, 250 - 120 * i, target.GetComponent<Collider2D>());
            // The view is called through SendMessage as OnTool1Hover to OnTool5Hover. h and t are
            // declared in the loop body, so each closure keeps its own tool and method name.
            var h = "OnTool" + (i + 1) + "Hover"; t.onHoverCollisionsEvt.AddListener(() => v.SendMessage(h, t));
            // Only the second tool sends its hover event once rather than on every hover.
            t.sendHoverEvtOnce = i == 1;
            var k = tools[i] = t.gameObject.AddComponent<UIToolCompleteCheck>();
            // Only the first tool starts touchable; the others are enabled as each earlier tool
            // completes.
            k.doneImage = Ui<Image>("Done", t.transform); k.touchEnable = i == 0;
        }
        // The cup armature under tool 3 carries the "drink" state that the drink test expects
        // while it plays.
        Arm("Cup", tools[3].transform, "idle", "drink").animator.AddState("drink", 1);
        comb = Tool("Comb", b1, 0, 250, hair.GetComponent<Collider2D>());
        // The comb shares tool 0's spot but starts hidden; it shows once the face is clean.
        comb.gameObject.SetActive(false); v.combTool = comb.gameObject;
        comb.onHoverCollisionsEvt.AddListener(() => v.OnHoverHair(comb));
        ui.secondBar = Ui<RectTransform>("Bar2", c, -120, 0);
        Ui<RectTransform>("Content", Ui<RectTransform>("Viewport", Ui<RectTransform>("ScrollBar", ui.secondBar)));
        // "Close2" ends a hair or umbrella choice, and the Upto steps depend on tapping it.
        Btn("Close2", ui.secondBar, 0, -330, ui.HideSecondBar);
        // The hand hint's image ignores raycasts so it never blocks taps under it.
        ui.handTip = Ui<RectTransform>("Hand", c); Ui<Image>("i", ui.handTip).raycastTarget = false;
        ui.hairIcons = Bar("HairIcons", c, v.ChangeHair, "hair0", "hair1", "hair2");
        ui.umbrellaIcons = Bar("UmbIcons", c, v.ChangeUmbrella, "umb0", "umb1");

        var bt = Add<BottomText>("BT", c);
        bt.headIcon = Ui<Image>("Head", bt.transform);
        bt.leftText = Ui<Text>("L", bt.transform); bt.rightText = Ui<Text>("R", bt.transform);
        bt.btnNext = Ui<Button>("Next", bt.transform, 700, -330);
        story = v.story = Add<Level1Story>("Story");
        // Each CSV row is speaker, voice clip and text. The story test shows speaker 1 on the left
        // with the "mia" head and speaker 2 on the right with "allan".
        story.bottomText = bt; story.dialogueCsv = Csv(csv);
        story.headIcons = new[] { new Sprite { name = "mia" }, new Sprite { name = "allan" } };
        // Eleven story animations named a0 to a10.
        story.storyArmature = Arm("SA", story.transform, Enumerable.Range(0, 11).Select(i => "a" + i).ToArray());
        story.allanArmature = Arm("Allan", story.transform, "run");
        // Allan starts at scale zero; the story test expects scale one on the third line and his
        // removal on the next.
        story.allanArmature.transform.localScale = Vector3.zero;
        skip = Btn("SkipBtn", c, 800, 330, story.SkipAll);
        if (more != null) more();
    }

    void MakeupPrefab()
    {
        var mp = Add<MakeupPopupController>("MakeupPopup");
        var c = PCanvas(mp);
        // PDirt is the face spot that the sponge must rub clean.
        var d = Spot("PDirt", mp.transform, 1, 0); Go("c", d.transform);
        var t = Tool("Sponge", c, -300, 0, d.GetComponent<Collider2D>());
        t.onHoverCollisionsEvt.AddListener(() => mp.OnHoverFace(t));
        mp.mainArmature = Add<Armature>("A", mp.transform);
        mp.water = Add<Slot>("W", mp.transform); mp.messHair = new Slot[0];
        mp.hairParent = Add<Slot>("PHair", mp.transform); Go("ph0", mp.hairParent.transform);
        var ph1 = Go("ph1", mp.hairParent.transform).transform;
        // Both frames are named style0 and style1; the makeup test expects style1 after "hair1"
        // was chosen in the level.
        for (int i = 0; i < 2; i++) Ui<DisplaySpriteFrames>("pp" + i, ph1).frames = new[] { new Sprite { name = "style0" }, new Sprite { name = "style1" } };
        mp.secondContent = Ui<RectTransform>("PSC", Ui<RectTransform>("PV", c, 0, -250));
        // One bar holds all four makeup icons. With Bar starting at 0 and Icons at 120, 240 and
        // 360, they land at x 120, 240, 360 and 480.
        var bar = Bar("Lips", mp.secondIconsParent = Ui<RectTransform>("SIP", c), mp.ChangeLipstick, "lip_3");
        Icons(bar, 120, mp.ChangeEyebrow, "brow_2"); Icons(bar, 240, mp.ChangeEyelash, "lash_2");
        Icons(bar, 360, mp.ChangeEyeShadow, "shadow_2");
        var face = Ui<RectTransform>("Face", c).gameObject.AddComponent<DisplayGameObjects>();
        // Only the third face image is the lipstick target.
        Ui<Image>("l0", face.transform); Ui<Image>("l1", face.transform); mp.lipStick = Ui<Image>("l2", face.transform);
        mp.eyebrow = Ui<Image>("eb", c); mp.eyebrowNormal = Ui<Image>("ebn", c);
        mp.eyelash = Ui<Image>("el", c); mp.eyeshadow = Ui<Image>("es", c);
        // topUI and bottomUI share one transform, so showing either shows both.
        mp.topUI = mp.bottomUI = Ui<RectTransform>("UI", c); mp.handTip = Ui<RectTransform>("PH", c);
        Btn("PClose", c, 400, 300, mp.Close); Btn("PClear", c, 400, 150, mp.ClearAll);
        Engine.AddResource("MakeupPopup", mp.gameObject);
    }

    void ShoesPrefab()
    {
        var sp = Add<ShoesPopupController>("DecoShoesPopup");
        var c = PCanvas(sp);
        var shoe = Box("Shoe", sp.transform, 0, 1, 2.5f);
        // Layer 5 is Unity's built-in UI layer.
        shoe.gameObject.layer = 5; sp.shoes = shoe.transform;
        sp.shoesPaint = shoe.gameObject.AddComponent<RenderTexturePainter>();
        sp.pattern = Add<SpriteRenderer>("Pat", shoe.transform);
        sp.stickerContainer = Go("Stk", sp.transform, -1.3f, 0).transform;
        sp.shoesMat = new Material(Shader.Find("shoe"));
        sp.secondContent = Ui<RectTransform>("SSC", Ui<RectTransform>("SV", c, 0, -300));
        sp.pencilIcons = Bar("Pens", c, sp.ChangePenColor, "pen_-1", "pen_3");
        sp.colorIcons = Bar("Cols", c, sp.ChangeBgColor, "col_0", "col_1", "col_2");
        sp.patternIcons = Bar("Pats", c, sp.ChangePattern, "pat_2");
        sp.stickerIcons = Bar("Stks", c, sp.AddSticker, "st_1");
        // Each bar gets a button named "B" plus the bar name, such as "BCols", placed by the bar's
        // sibling index; the lambda captures its own b per iteration.
        foreach (var b in new[] { sp.pencilIcons, sp.colorIcons, sp.patternIcons, sp.stickerIcons })
            Btn("B" + b.name, c, -400, 300 - 100 * b.GetSiblingIndex(), () => sp.ShowSecondBar(b));
        Btn("SClose", c, 400, -100, sp.Close); Btn("SClear", c, 400, -200, sp.ClearAll);
        Engine.AddResource("DecoShoesPopup", sp.gameObject);
    }

    // Builds the level, skips its story (which ends it at once) and waits for the tool bar.
    void Start(Action more = null)
    {
        // Two dialogue rows are enough, since the story is skipped at once.
        Build(more, "1,Vo/1,Hi", "2,Vo/2,Bye");
        Messenger.AddListener<string, float>("event_set_progress_indicator_progress", (n, x) => progress = x);
        Wait(0.3f);
        Tap(skip);
        // After the skip, the dialogue, skip button and story armature must be hidden and Mia
        // shown.
        Assert.False(On(story.bottomText) || On(skip) || On(story.storyArmature) || !On(v.mainArmature));
        Wait(2);
    }

    static void Release()
    {
        // Ends whatever drag is held; the release position does not matter to the callers.
        Engine.PointerUp(ScreenOf(Vector3.zero));
        Wait(0.1f);
    }

    static void Wipe(Component tool, int rubs, params Component[] spots)
    {
        // Held drag onto the first spot, then rubs every spot in turn. Callers pass 36 rubs for a
        // dirt spot and 202 for the hair.
        Drag(P(tool), P(spots[0]), 5, true);
        foreach (var s in spots) Rub(P(s), rubs);
        Release();
        // Gives the tool time to return and its completion to register.
        Wait(0.6f);
    }

    void Open(int i, float wait = 1.5f)
    {
        // A plain drag drops the tool on the target, which opens that tool's popup or animation;
        // wait covers its intro.
        Drag(P(tools[i]), P(target));
        Wait(wait);
    }

    // Plays the first n tools the shortest way.
    void Upto(int n)
    {
        // Face dirt, then comb, then hair style 1, then closing the bar. The waits let each tool
        // finish before the next unlocks.
        if (n > 0) { Wipe(tools[0], 36, d1, d2); Wipe(comb, 202, hair); Wait(2); Tap("hair1"); Tap("Close2"); Wait(2); }
        // 101 rubs clean the popup face before closing it.
        if (n > 1) { Open(1); Wipe(F("Sponge"), 101, F("PDirt")); Tap("PClose"); Wait(2.5f); }
        if (n > 2) { Open(2); Tap("SClose"); Wait(2.5f); }
        // Tool 3 needs no input, only 4 seconds for the drink to finish.
        if (n > 3) Open(3, 4);
        if (n > 4) { Open(4, 2.5f); Tap("Close2"); Wait(2); }
    }

    [Fact]
    public void StoryPlaysLineByLineThenShowsMiaAndTheTools()
    {
        Clip("Vo/1", 2);
        // The test adds an "a9" state to the story armature before the story starts.
        Build(() => story.storyArmature.animator.AddState("a9", 1), "1,Vo/1,Hello", "2,Vo/2,Hi", "1,Vo/3,Run", "2,Vo/4,Bye");
        var bt = story.bottomText;
        var allan = story.allanArmature;
        Action next = () => { Tap(bt.btnNext); Wait(0.2f); };
        // With the first clip set to 2 seconds, the text is still empty at 1.1 s and shows "Hello"
        // by 1.3 s, with Mia's head and no right-hand text.
        Wait(1.1f);
        Assert.Equal("", bt.leftText.text);
        Wait(0.2f);
        Assert.True(bt.leftText.text == "Hello" && !On(bt.rightText) && AudioManager.Instance.transform.Cast<Transform>().Any(a => a.name == "Vo/1") && bt.headIcon.sprite.name == "mia");
        next();
        Assert.True(bt.rightText.text == "Hi" && !On(bt.leftText) && bt.headIcon.sprite.name == "allan");
        next();
        Assert.True(allan.transform.localScale == Vector3.one);
        next();
        Assert.True(allan == null && bt.leftText.text == "Bye");
        Tap(bt.btnNext);
        // The last Next ends the story: Mia shows and a BlockLayer holds input while she and the
        // bar move in.
        Assert.True(!On(story.storyArmature) && On(v.mainArmature) && Find<BlockLayer>() && !On(bt));
        Wait(0.5f);
        Assert.Equal(1, v.mainArmature.transform.localPosition.x, 3);
        Wait(1.2f);
        // After 1.7 s the block is gone and the first bar sits at x 85.
        Assert.True(!Find<BlockLayer>() && ui.firstBar.anchoredPosition.x == 85);
        // A Next after the story has ended must not move Mia again.
        Tap(bt.btnNext);
        Wait(1.2f);
        Assert.Equal(1, v.mainArmature.transform.localPosition.x, 3);
    }

    [Fact]
    public void ToolOneCleansTheFaceWhileTheOthersWait()
    {
        Start();
        // Tools 1 to 4 are still locked, so each snaps back to within 0.2 of its home.
        for (int i = 1; i < 5; i++)
        {
            Vector3 home = P(tools[i]);
            Drag(home, P(target), 5, true);
            Assert.True(Vector3.Distance(home, P(tools[i])) < 0.2f);
            Release();
        }
        Drag(P(tools[0]), P(d1), 5, true);
        Rub(P(d1), 9);
        // Nine rubs lower the dirt alpha from 1 to 0.7.
        Assert.Equal(0.7f, d1.color.a, 3);
        Rub(P(d1), 30);
        // Clearing one of the two spots gives progress 0.5 and leaves one collider.
        Assert.True(d1.color.a == 0 && progress == 0.5f && tools[0].GetComponent<CollisionTriggerTool>().targetColliderCount == 1);
        Rub(P(d2), 36);
        Release(); Wait(0.6f);
        // With both spots clean, tool 0 hides and the comb shows with the hand hint.
        Assert.True(progress == 1 && !On(tools[0]) && On(comb) && On(ui.handTip));
    }

    [Fact]
    public void CombOpensTheHairBarWithALockedStyle()
    {
        // The third hair icon is marked Full_Content, so tapping it opens the purchase popup
        // instead of changing the hair.
        Start(() => ui.hairIcons.GetChild(2).GetComponent<ToolIconButton>().iapShopType = IapPopUp.IapShopType.Full_Content);
        Wipe(tools[0], 36, d1, d2);
        Drag(P(comb), P(hair), 5, true);
        Rub(P(hair), 9);
        // Nine comb rubs give 0.05 progress; 192 more finish it.
        Assert.Equal(0.05f, progress, 3);
        Rub(P(hair), 192);
        Release(); Wait(2);
        Assert.True(ui.hairIcons.gameObject.activeInHierarchy);
        Tap(ui.hairIcons.GetChild(2));
        Assert.True(IapPopUp.Instance != null && v.hairIndex == -1);
        Wait(0.5f); Tap(IapPopUp.Instance.transform.Find("CloseBtn")); Wait(1);
        Tap(ui.hairIcons.GetChild(1));
        // Hair 1 hides the "Mhiar2" slot and moves the hair slot and every hair frame to index 1.
        Assert.True(Sl("Mhiar2").displayIndex == -1 && v.hairParent.GetComponent<Slot>().displayIndex == 1);
        Assert.All(v.hairParent.GetComponentsInChildren<DisplaySpriteFrames>(), x => Assert.Equal(1, x.displayIndex));
        Tap("Close2"); Wait(1.3f);
        Drag(P(tools[0]), P(d1));
        Wait(1);
        // After the bar closes, tool 0 is back and complete, the comb and hint are gone, and only
        // tool 1 is unlocked.
        Assert.True(On(tools[0]) && !On(comb) && !On(ui.handTip));
        Assert.True(tools[0].Complete && tools[1].touchEnable && !tools[2].touchEnable);
    }

    [Fact]
    public void MakeupPopupCleansLoadsAndApplies()
    {
        // PNG files the makeup popup loads for its default and chosen items.
        Png("lipstick/lipstickcolor_1", "lipstick/lipstickcolor_3", "eyebrow/eyebrow_2", "eyelash/eyelash_2", "eyeshadow/eyeshadow_2");
        Start(); Upto(1);
        // Closing before the face is clean must not complete tool 1 or unlock tool 2.
        Open(1); Tap("PClose"); Wait(2.5f);
        Assert.False(tools[1].Complete || tools[2].touchEnable);
        Open(1);
        var mp = Find<MakeupPopupController>();
        Assert.True(mp.hairParent.displayIndex == 1 && mp.water.displayIndex == -1);
        // The popup mirrors the level's chosen hair, style 1, and starts with its water slot off.
        Assert.All(mp.hairParent.GetComponentsInChildren<Image>(), i => Assert.Equal("style1", i.sprite.name));
        Wipe(F("Sponge"), 101, F("PDirt"));
        // Once clean, the bottom UI shows and the lipstick defaults to color_1.
        Assert.True(mp.isCleanDone && On(mp.bottomUI) && mp.lipStick.sprite.name.EndsWith("color_1.png"));
        Wait(1);
        foreach (var n in new[] { "lip_3", "brow_2", "lash_2", "shadow_2" }) Tap(n);
        // Each tapped item swaps its image to the matching file: color_3, eyebrow_2, eyelash_2 or
        // eyeshadow_2.
        foreach (var i in new[] { mp.lipStick, mp.eyebrow, mp.eyelash, mp.eyeshadow }) Assert.Matches("(color_3|w_2|h_2).png$", i.sprite.name);
        Tap("PClear"); Yes();
        // Clearing restores the plain brow, hides the shadow, unsets the lash and returns the
        // lipstick to color_1.
        Assert.True(On(mp.eyebrowNormal) && mp.eyeshadow.color == Color.clear && mp.eyelashIndex == -1);
        Assert.EndsWith("color_1.png", mp.lipStick.sprite.name);
        Tap("shadow_2"); Tap("PClose"); Wait(0.4f);
        // Closing copies the choices onto Mia's slots, and the lipstick sprite itself reaches
        // mouth child 2.
        Assert.True(Sl("eye shadow_2").displayIndex == 1 && Sl("Mbrow4_2").displayIndex == 0 && Sl("Mmouse5").displayIndex == 2);
        Assert.Same(mp.lipStick.sprite, F("Mmouse5").GetChild(2).GetComponent<SpriteRenderer>().sprite);
        Wait(2);
        Assert.True(tools[1].Complete && tools[2].touchEnable);
    }

    [Fact]
    public void ShoesPopupDecoratesTheShoes()
    {
        Png("shoes/rainshoesshading_2");
        Start(); Upto(2); Open(2);
        var sp = Find<ShoesPopupController>();
        var strokes = sp.shoesPaint.strokes;
        Vector3 shoe = P(sp.shoes), off = new Vector3(4, -3);
        Tap("pen_-1");
        // Press on the shoe, move off it, and move back; with pen_-1 this records two strokes,
        // both colourful lines.
        Engine.PointerDown(ScreenOf(shoe));
        Engine.PointerMove(ScreenOf(off));
        Engine.PointerMove(ScreenOf(shoe));
        Release();
        Assert.Equal(2, strokes.Count);
        Assert.All(strokes, x => Assert.Equal(RenderTexturePainter.PaintType.DrawColorfulLine, x.type));
        Tap("SClear"); Yes();
        Assert.Empty(strokes);
        Tap("BCols"); Tap("col_2"); Tap("BPats"); Tap("pat_2"); Tap("BStks");
        // 22 taps add only 20 stickers, so the container is capped at 20.
        for (int i = 0; i < 22; i++) Tap("st_1");
        Assert.True(sp.shoesMat.GetFloat("_Hue") == 46 && sp.pattern.sprite.name.EndsWith("shading_2.png"));
        Assert.Equal(20, sp.stickerContainer.childCount);
        // Dragging a sticker off the shoe removes it.
        Drag(P(sp.stickerContainer.GetChild(0)), off); Wait(1);
        Assert.Equal(19, sp.stickerContainer.childCount);
        Tap("SClose"); Wait(0.4f);
        var copy = v.shoesContainer.GetChild(0);
        // Closing shows Mia's shoes with the same paint texture, pattern and a copy of the 19
        // stickers.
        Assert.True(On(v.shoes) && sp.shoesPaint.canvasMat.mainTexture == v.shoesPainter.canvasMat.mainTexture);
        Assert.True(sp.pattern.sprite == v.shoesPattern.sprite && copy.childCount == 19);
        Wait(2);
        Assert.True(tools[2].Complete && tools[3].touchEnable);
    }

    [Fact]
    public void DrinkPlaysGoesHomeThenIsDone()
    {
        Start(); Upto(3);
        Vector3 home = P(tools[3]);
        Open(3, 1.2f);
        // 1.2 s after the drop the cup plays "drink".
        Assert.True(Is(tools[3].GetComponentInChildren<Animator>(), "drink"));
        Wait(1);
        // The tool is home by 2.2 s but completes only about 2 s later.
        Assert.True(P(tools[3]) == home && !tools[3].Complete);
        Wait(2);
        Assert.True(tools[3].Complete && tools[4].touchEnable);
    }

    [Fact]
    public void UmbrellaOpensItsBarAndSetsBothHalves()
    {
        Start(); Upto(4); Open(4, 2.5f);
        // The umbrella tool shrinks to zero while its icon bar is open.
        Assert.True(tools[4].transform.localScale == Vector3.zero && ui.umbrellaIcons.gameObject.activeInHierarchy);
        Tap(ui.umbrellaIcons.GetChild(1)); Wait(0.5f);
        // One choice sets both the front and back umbrella slots.
        Assert.True(v.umbrellaFront.displayIndex == 1 && v.umbrellaBack.displayIndex == 1);
        Tap("Close2"); Wait(2);
        Assert.True(tools[4].Complete);
    }

    [Fact]
    public void FifthToolEndsTheLevel()
    {
        var u = UnlockManager.instance;
        Start(); Upto(5); Wait(2.1f);
        // Finishing the last tool unlocks map level 2, counts one completion and shows the present
        // popup.
        Assert.True(u.GetUnlockMapLevel() == 2 && u.GetLvCompleteCount() == 1 && Find<PresentPopupController>());
        UnlockManager.full_version = "full";
        PluginManager.Instance.MarkPaid("full");
        Engine.AddScene("MapPage", () => { });
        // With the full version paid and map level 4 already unlocked, finishing must load MapPage
        // without lowering the unlock.
        u.SetMapLevel(4);
        v.OnGameDone(); Wait(3.5f);
        Assert.True(SceneManager.GetActiveScene().name == "MapPage" && u.GetUnlockMapLevel() == 4);
    }

    void BottlePrefab()
    {
        var mp = Add<MagicBottlePopupController>("MagicBottlePopup");
        var c = PCanvas(mp);
        var bowl = Box("Bowl", mp.transform, 0, 0.5f, 1.5f);
        // The bowl armature has one animation per pour, b0 to b2, chosen by how many bottles have
        // poured.
        mp.bowlArmature = Arm("BowlA", mp.transform, "b0", "b1", "b2"); mp.bowlCenter = bowl.transform;
        mp.waterMat = new Material(Shader.Find("water"));
        // Water colours are indexed by each bottle's displayIndex.
        mp.waterColors = new[] { Color.white, Color.black, new Color(1, 0, 0, 1) };
        mp.targetBottlesParent = Ui<RectTransform>("Targets", c, 0, 300);
        mp.toolBottlesParent = Ui<RectTransform>("Bottles", c, 0, -250);
        for (int i = 0; i < 3; i++)
        {
            Ui<DisplaySpriteFrames>("tg" + i, mp.targetBottlesParent);
            // Bottles sit at x -300, -100 and 100, and each one hovers the bowl.
            var t = Tool("Bot" + i, mp.toolBottlesParent, 200 * i - 300, 0, bowl);
            var b = Add<MagicBottle>("B", t.transform); b.displayIndex = i;
            b.slots = Enumerable.Range(0, 4).Select(k => Add<Slot>("s" + k, b.transform).transform).ToArray();
            var an = b.gameObject.AddComponent<Animator>();
            // open leads to pour, and pour leads to the empty-bottle state after 2 seconds.
            an.AddState("2open", 0.5f, "3pour"); an.AddState("3pour", 2, "4kongpingzi");
            t.onHoverCollisionsEvt.AddListener(() => mp.OnBottleHover(t));
            // Starting any bottle drag hides the hand hint.
            t.m_OnToolStart.AddListener(() => mp.handTip.gameObject.SetActive(false));
        }
        mp.handTip = Ui<RectTransform>("BH", c);
        mp.toolSpoon = Ui<RectTransform>("Spoon", c, 800, -250); mp.toolSpoon.gameObject.SetActive(false);
        mp.pourPosition = Ui<RectTransform>("Pour", c, 150, 150);
        Engine.AddResource("MagicBottlePopup", mp.gameObject);
        Engine.AddResource("BottlePour", Add<ParticleSystem>("BP").gameObject);
    }

    [Fact]
    public void BottlesPourThenTheSpoonComes()
    {
        // BottlePrefab runs as the extra setup, so the popup resource exists before Show.
        Start(BottlePrefab);
        var mp = BasePopUp.Show<MagicBottlePopupController>("MagicBottlePopup");
        Wait(1);
        // Pouring out of index order shows that the bowl animation follows the pour count, while
        // the target frame and water colour follow the bottle.
        int[] order = { 2, 0, 1 };
        for (int i = 0; i < 3; i++)
        {
            var b = mp.toolBottlesParent.GetChild(order[i]);
            Vector3 home = P(b);
            Assert.True(On(mp.handTip));
            Drag(home, P(mp.bowlCenter), 5, true); Release();
            Assert.False(On(mp.handTip));
            Wait(2);
            Assert.True(Is(b.GetComponentInChildren<Animator>(), "3pour") && Is(mp.bowlArmature.animator, "b" + i));
            Assert.Equal(order[i], mp.targetBottlesParent.GetChild(i).GetComponent<DisplaySpriteFrames>().displayIndex);
            Wait(2);
            Assert.True(P(b) == home && mp.waterMat.GetColor("_Color") == mp.waterColors[order[i]]);
            Wait(3.4f);
            // The hint and spoon return only after the third pour.
            Assert.True(On(mp.handTip) == (i == 2) && On(mp.toolSpoon) == (i == 2));
            Wait(1);
        }
        // The spoon ends at anchored x 32.
        Assert.Equal(32, mp.toolSpoon.anchoredPosition.x, 3);
    }

    [Fact]
    public void DraggingMiaDownRevealsHerBodyOnce()
    {
        MermaidMia mm = null;
        Start(() =>
        {
            mm = Add<MermaidMia>("Mermaid");
            // The touch body sits under an inactive parent with its collider off; ShowTouchMia
            // enables both.
            var t = mm.touchBody = Box("Body", Go("TB", null, -2, 1).transform, 0, 0, 2).gameObject.AddComponent<MermaidTouchBody>();
            t.GetComponent<Collider2D>().enabled = false; t.transform.parent.gameObject.SetActive(false);
            Go("White", t.transform); t.touchParticle = Go("TP");
            t.normalBodyMask = t.gameObject.AddComponent<SpriteMask>();
            // Press stands in for an EventTrigger, so a pointer press starts the body touch.
            t.gameObject.AddComponent<Press>().down.AddListener(t.OnBodyTouchBegin);
            mm.fishBody = Add<MeshRenderer>("Fish"); mm.miaFishBodyMat = new Material(Shader.Find("fish"));
            mm.bodyScalesParent = Go("Scales").transform;
            for (int i = 0; i < 3; i++) Go("sc" + i, mm.bodyScalesParent).transform.localScale = Vector3.zero;
        });
        var body = mm.touchBody;
        var at = P(body);
        int done = 0;
        body.OnMermaidNormalBodyChangeDone += () => done++;
        mm.ShowTouchMia();
        Assert.True(On(ui.handTip) && body.GetComponent<Collider2D>().enabled);
        Drag(at, at + new Vector3(0, -2.5f), 5, true);
        // Dragging 2.5 down stretches the mask below -2.4 without finishing.
        Assert.True(body.normalBodyMask.maskSize.y < -2.4f && done == 0);
        Engine.PointerMove(ScreenOf(at + new Vector3(0, -3.5f)));
        Engine.PointerMove(ScreenOf(at + new Vector3(0, -3.7f)));
        Release();
        Assert.Equal(1, done);
        // Moving past the end finishes once, and the mask stops at -3.1 although the pointer went
        // to -3.7.
        Assert.Equal(-3.1f, body.normalBodyMask.maskSize.y, 3);
        Assert.False(body.GetComponent<Collider2D>().enabled || On(ui.handTip));
        Wait(0.8f);
        // The fish body hides by 0.8 s, and all three scales grow to full size by 2.3 s.
        Assert.False(On(mm.fishBody));
        Wait(1.5f);
        Assert.All(mm.bodyScalesParent.Cast<Transform>(), s => Assert.Equal(Vector3.one, s.localScale));
    }
}
