/*
 * Plays the Level4 food scene through its story, five food tools and the closing feeding of Allan,
 * building every object by hand for each fact. Level sets the map level and loads the scene with
 * Build as its callback; Build wires the page manager, view, story and tool bar, then registers
 * the five popup resources the tools open. Open clicks through a one-line story with the earlier
 * tools marked complete, and UseTool drops a tool on the table so a fact can work inside that
 * tool's popup. Hover handlers are reached by SendMessage name, so each hover string must match a
 * method on its target.
 */
using System.IO;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using O = UnityEngine.Object;

public class Level4Tests : Scene
{
    MakeFoodGameViewController view;
    MakeFoodUIController ui;
    /// <summary>
    /// Given to view.tools in Build; index i is the tool on row i of the first bar.
    /// </summary>
    UIToolCompleteCheck[] checks = new UIToolCompleteCheck[5];
    Button next;
    Text left, right;
    /// <summary>
    /// A sprite instance of its own, so facts can tell the soup tool's second frame apart from its
    /// first.
    /// </summary>
    Sprite soupFrame = new Sprite();
    /// <summary>
    /// W is (2, 0), the centre of the Table box every bar tool reacts to; V, (-2, 0), is where the
    /// cut fact drops the knife and scraper.
    /// </summary>
    static readonly Vector3 W = new Vector3(2, 0), V = new Vector3(-2, 0);

    static Armature Arm(GameObject go, params string[] anims)
    {
        Armature a = go.AddComponent<Armature>();
        a.animator = go.AddComponent<Animator>();
        a.anims = anims;
        return a;
    }

    /// <summary>
    /// Checks only layer 0's current state, by name.
    /// </summary>
    static bool Is(Armature a, string state) { return a.animator.GetCurrentAnimatorStateInfo(0).IsName(state); }

    /// <summary>
    /// Multiplies whatever size the collider starts with by 200, so drops on UI objects can
    /// register.
    /// </summary>
    static BoxCollider2D Col(Component ui) { var box = ui.gameObject.AddComponent<BoxCollider2D>(); box.size *= 200; return box; }

    /// <summary>
    /// Width defaults to 100.
    /// </summary>
    static RectTransform R(string name, Transform parent, float x = 0, float y = 0, float w = 100) { return Ui<RectTransform>(name, parent, x, y, w); }

    static void Run(float seconds) { Engine.Run(seconds); }

    static ParticleSystem Ps(Component c) { return c.gameObject.AddComponent<ParticleSystem>(); }

    static GameObject Hide(Component c) { c.gameObject.SetActive(false); return c.gameObject; }

    static T Find<T>() where T : O { return O.FindObjectOfType<T>(); }

    // A drag tool whose hover event calls `hover` on `target` with the tool.
    static RectTransform Tool(string name, Transform parent, float x, float y, Component target, string hover, params Collider2D[] targets)
    {
        // sendHoverEvtOnce is on, and tool is a local of each call, so every listener sends its
        // own tool.
        CollisionTriggerTool tool = Ui<UGUIDrag>(name, parent, x, y).gameObject.AddComponent<CollisionTriggerTool>();
        tool.colliders = targets;
        tool.sendHoverEvtOnce = true;
        tool.drager.triggerPos = tool.transform;
        tool.onHoverCollisionsEvt.AddListener(() => target.SendMessage(hover, tool));
        return (RectTransform)tool.transform;
    }

    /// <summary>
    /// p is registered as resource name, and a fresh canvas sorted at 10 is parented under it with
    /// local values kept (worldPositionStays false); the canvas comes back as the parent for popup
    /// parts.
    /// </summary>
    static RectTransform Popup<T>(string name, out T p) where T : BasePopUp
    {
        p = Go(name).AddComponent<T>();
        Engine.AddResource(name, p.gameObject);
        RectTransform c = Canvas();
        c.SetParent(p.transform, false);
        c.GetComponent<Canvas>().sortingOrder = 10;
        return c;
    }

    /// <summary>
    /// Only `tool` starts touchable, and csv becomes the story rows.
    /// </summary>
    void Level(int mapLevel, int tool, params string[] csv) { UnlockManager.instance.SetMapLevel(mapLevel); Load("Level4", () => Build(tool, csv)); }

    void Build(int tool, string[] csv)
    {
        RectTransform c = Canvas();
        var pm = Go("PM").AddComponent<MakeFoodPageManager>();
        pm.levelfinishParticle = pm.quanpingParticle = pm.quanpingsmallParticle = Ps(pm);
        pm.uiController = ui = Go("UI", c).AddComponent<MakeFoodUIController>();
        // One rect fills all four UI slots.
        ui.btnHome = ui.btnStore = ui.btnMoregame = ui.secondBar = R("Btn", c);
        ui.firstBar = R("First", c, -90);
        ui.SecondIcons = new RectTransform[0];
        pm.gameViewController = view = Go("View").AddComponent<MakeFoodGameViewController>();
        var st = view.story = Go("Story").AddComponent<Level4Story>();
        st.dialogueCsv = Csv(csv);
        st.headIcons = new Sprite[0];
        st.miaArmature = Arm(Go("SMia"));
        st.momArmature = Arm(Go("Mom"));
        st.storyBgUp = Go("Up").AddComponent<SpriteRenderer>();
        st.storyBgDown = Go("Down").AddComponent<SpriteRenderer>();
        var bt = st.bottomText = Go("Bottom", c).AddComponent<BottomText>();
        bt.leftText = left = Ui<Text>("L", c, 0, 350);
        bt.rightText = right = Ui<Text>("R", c, 200, 350);
        bt.btnNext = next = Ui<Button>("Next", c, 400, -300);
        view.mainArmature = Arm(Go("Mia"));
        view.finishHospital = Arm(Go("Hospital"), "h0", "h1");
        // Mia and Allan for the ending start hidden; the last fact expects both shown once the
        // hospital object is destroyed.
        view.finishMia = Arm(Hide(Go("FMia").transform));
        var allan = view.finishAllan = Arm(Hide(Go("Allan").transform), "a0", "a1", "a2", "eat", "drink");
        allan.animator.AddState("eat", 0.5f);
        allan.animator.AddState("drink", 0.5f);
        // The mouth box at (3, 1), size 1, is the only collider of the food tools, and the last
        // fact drags each food to (3, 1).
        var mouth = Box("Mouth", allan.transform, 3, 1, 1);
        view.orderPop = Go("Order").AddComponent<SpriteRenderer>();
        Go("Dish", view.orderPop.transform).AddComponent<DisplaySpriteFrames>();
        view.foodTools = new Image[4];
        // Four food tools at x = -300, -150, 0 and 150, y -300, all sending OnFoodHoverMouth to
        // the view; index 0 is the soup, which the last fact expects to make Allan drink, not eat.
        for (int i = 0; i < 4; i++)
            (view.foodTools[i] = Tool(i == 0 ? "SoupTool" : "Food", c, -300 + 150 * i, -300, view, "OnFoodHoverMouth", mouth).GetComponent<Image>()).raycastTarget = false;
        // Table at (2, 0), size 2, is the single drop target of all five bar tools.
        var table = Box("Table", null, 2, 0, 2);
        view.tools = checks;
        for (int i = 0; i < 5; i++)
        {
            // Rows sit at y = 250, 125, 0, -125 and -250, and send OnTool1Hover to OnTool5Hover.
            var t = Tool("Tool", ui.firstBar, -400, 250 - 125 * i, view, "OnTool" + (i + 1) + "Hover", table);
            checks[i] = t.gameObject.AddComponent<UIToolCompleteCheck>();
            checks[i].touchEnable = i == tool;
            checks[i].doneImage = Ui<Image>("Done", t);
            // Only the third tool gets frames; the soup fact expects soupFrame shown after the
            // soup is done and not after a close without vegetables.
            if (i == 2) t.gameObject.AddComponent<DisplaySpriteFrames>().frames = new[] { new Sprite(), soupFrame };
        }
        Engine.AddResource("StarAnimImage", Go("Star"));
        Engine.AddResource("PresentPopup", Go("Present").AddComponent<PresentPopupController>().gameObject);
        WashPrefab(); CutPrefab(); SoupPrefab(); PourPrefab(); PizzaPrefab();
    }

    // Map level 4, the steps before `tool` done, a one-line story clicked through to the tool bar.
    void Open(int tool)
    {
        Level(4, tool, "1,Vo/1,Hi");
        for (int i = 0; i < tool; i++) checks[i].SetComplete();
        Run(1);
        Tap(next);
        Run(4);
    }

    /// <summary>
    /// Drags tool i from its bar row onto the table, then waits 1 s for its popup.
    /// </summary>
    void UseTool(int i) { Drag(checks[i].transform.position, W); Run(1); }

    static void WashPrefab()
    {
        RectTransform c = Popup("WashVegetablePopup", out WashVegetablePopupController p);
        p.handTip = p.handClickTip = R("Hand", c);
        p.doneParticle = Ps(p);
        Button tap = Ui<Button>("Tap", R("TapP", c, 0, 250));
        tap.onClick.AddListener(() => p.OnTapClick());
        (p.tap = tap.GetComponent<Image>()).raycastTarget = false;
        // The water at x 200 is the sole collider of both vegetables.
        Col(p.water = R("Water", c, 200, 0));
        p.toolCarrot = Veg(p, c);
        p.toolPotato = Veg(p, c);
        // Dirt relies on Veg building Body as each vegetable's first child and Dirt as Body's
        // first child.
        p.toolSponge = Tool("Sponge", c, 968, -250, p, "OnSpongeHoverVegetable", Dirt(p.toolCarrot), Dirt(p.toolPotato));
        // Unlike every other tool here, the sponge does not send its hover only once.
        Hide(p.toolSponge).GetComponent<CollisionTriggerTool>().sendHoverEvtOnce = false;
    }

    static BoxCollider2D Dirt(Transform veg) { return veg.GetChild(0).GetChild(0).GetComponent<BoxCollider2D>(); }

    static RectTransform Veg(WashVegetablePopupController p, RectTransform c)
    {
        // Both vegetables start hidden at x -968 with the same shape.
        var t = Tool("Veg", c, -968, 0, p, "OnVegetableHoverWater", p.water.GetComponent<BoxCollider2D>());
        Col(Ui<Image>("Dirt", R("Body", t)));
        Hide(t);
        return t;
    }

    static void CutPrefab()
    {
        RectTransform c = Popup("CutVegetablePopup", out CutVegetablePopupController p);
        p.doneParticle = Ps(p);
        // The knife reacts to both vegetables, the scraper only to the potato.
        Collider2D carrot = Col(p.carrot = CutVeg(c, "carrot")), potato = Col(p.potato = CutVeg(c, "potato"));
        Hide(p.toolKnife = Tool("Knife", c, 968, -250, p, "OnToolKnifeHover", carrot, potato));
        Hide(p.toolScraper = Tool("Scraper", c, 968, -250, p, "OnToolScraperHover", potato));
    }

    static RectTransform CutVeg(RectTransform c, string name)
    {
        RectTransform v = R(name, c, -968, 0);
        // States "0" to "5"; the cut fact expects "3" on the carrot after the knife.
        Arm(v.gameObject, "0", "1", "2", "3", "4", "5").animator.AddState("3", 1);
        R("Body", v);
        RectTransform points = R("Points", v);
        R("At", R("knife", points, 50));
        R("At", R("Scratch", points, -50));
        Hide(v);
        return v;
    }

    static void SoupPrefab()
    {
        RectTransform c = Popup("MakeSoupPopup", out MakeSoupPopupController p);
        p.handClick = R("Hand", c);
        p.popParticle = Ps(p);
        Hide(p.secondUI = R("SecondUI", c, 0, -250));
        p.secondContent = R("Content", p.secondUI);
        p.vegetableIcons = R("Icons", c, 0, 0, 300);
        // Icons at x -100, 0 and 100; icon is declared per iteration, so each click passes its own
        // object.
        for (int i = 0; i < 3; i++)
        {
            Button icon = Ui<Button>("Icon", p.vegetableIcons, -100 + 100 * i, 0, 80, 80);
            icon.onClick.AddListener(() => p.OnAddVegetable(icon.gameObject));
        }
        p.vegetableContainer = R("Pot", c, 0, 100);
        UIPolygon fire = p.addFireButton = Ui<UIPolygon>("Fire", c);
        fire.raycastTarget = false;
        fire.gameObject.AddComponent<Button>().onClick.AddListener(() => p.OnAddFire(fire));
        Button close = Ui<Button>("Close", c, 400, 300);
        close.onClick.AddListener(() => p.Close());
        p.closeButtonDisplay = close.gameObject.AddComponent<DisplaySpriteFrames>();
        p.progress = R("Progress", c, 0, 300).gameObject.AddComponent<ProgressIndicator>();
        p.progress.fill = R("Fill", p.progress.transform);
        Image sw = Ui<Image>("Switch", c, -300, 0);
        sw.gameObject.AddComponent<Button>().onClick.AddListener(() => p.OnSwitchButtonClick(sw));
    }

    static void PourPrefab()
    {
        RectTransform c = Popup("PourSoupPopup", out PourSoupPopupController p);
        Hide(p.clickTip = R("Click", c));
        p.doneParticle = Ps(p);
        p.lunchbox = Arm(R("Box", c).gameObject, "pour0", "pour1", "pour2", "x", "close");
        // Each pour state gets 0.5 s; the pour fact expects "pour1" on opening and "pour2" 0.5 s
        // later.
        for (int i = 0; i < 3; i++) p.lunchbox.animator.AddState("pour" + i, 0.5f);
        p.touchImage = Ui<Image>("Touch", c, 0, -100, 200, 200);
        p.touchImage.raycastTarget = false;
        var touch = p.touchImage.gameObject.AddComponent<UITouchScale>();
        touch.onTouchClick.AddListener(() => p.OnLunchBoxClick(touch));
    }

    static void PizzaPrefab()
    {
        RectTransform c = Popup("JigsawPizzaPopup", out JigsawSecondPopController p);
        p.topPartsPoints = R("Points", c);
        p.topParts = R("Parts", c);
        p.bottomPartsPoints = R("Slots", c);
        // Points at x -100 and 100, y 100, carry colliders; slots lie below at y -200, and parts
        // start over the points.
        for (int i = 0; i < 2; i++)
        {
            var point = Col(R("p" + i, p.topPartsPoints, -100 + 200 * i, 100));
            R("p" + i, p.bottomPartsPoints, -100 + 200 * i, -200);
            Tool("p" + i, p.topParts, -100 + 200 * i, 100, p, "OnPartHover", point);
        }
        p.currentText = p.totalText = Ui<Text>("Count", c, 400, 300);
        p.doneImage = Ui<Image>("Done", c, 0, -350);
        p.doneParticle = Ps(p);
    }

    [Fact]
    public void LockedUntilBoughtThenStoryThenToolBarAndMia()
    {
        // The level stays locked on map level 3 until "levels" is paid, so no line shows before
        // the Buy tap.
        UnlockManager.all_level = "levels";
        Clip("Vo/1", 1);
        Clip("Vo/2", 1);
        Level(3, 0, "1,Vo/1,Hi", "2,Vo/2,Bye");
        Level4Story st = view.story;
        Run(1);
        Assert.Equal("", left.text);
        PluginManager.Instance.MarkPaid("levels");
        Tap(IapPopUp.Instance.transform.Find("Buy").position);
        Run(1);
        // After buying, the top background is at y -10, "Hi" is shown, Mia speaks and Mom idles; 1
        // s later Mia stands by.
        Assert.Equal(-10, st.storyBgUp.transform.position.y);
        Assert.Equal("Hi", left.text);
        Assert.True(Is(st.miaArmature, "1speak") && Is(st.momArmature, "1default"));
        Run(1);
        Assert.True(Is(st.miaArmature, "2Standby"));
        Tap(next);
        Run(0.5f);
        Assert.Equal("Bye", right.text);
        Assert.True(Is(st.miaArmature, "2Standby") && Is(st.momArmature, "2speak2"));
        Tap(next);
        Run(1.8f);
        // After the story the bar is hidden with Mia at x -7.68; 1.5 s later the bar is at x 85,
        // and a line shown after the end must not move Mia.
        Assert.False(ui.firstBar.gameObject.activeSelf);
        Assert.Equal(-7.68f, view.mainArmature.transform.position.x, 3);
        Run(1.5f);
        Assert.Equal(85, ui.firstBar.anchoredPosition.x);
        st.bottomText.ShowText("Later", true);
        Tap(next);
        Run(1);
        Assert.Equal(-7.68f, view.mainArmature.transform.position.x, 3);
    }

    [Fact]
    public void SkipAllDuringTheSlideInShowsNoLine()
    {
        // Skipping 0.2 s into the slide-in must keep the first line from ever showing.
        Level(4, 0, "1,Vo/1,Hi");
        Run(0.2f);
        view.story.SkipAll();
        Run(1);
        Assert.Equal("", left.text);
    }

    void Sponge(WashVegetablePopupController p)
    {
        // A held drag from the sponge to W, a rub of 110 there, release, then 1.2 s.
        Drag(p.toolSponge.position, W, 5, true);
        Rub(W, 110);
        Engine.PointerUp(ScreenOf(W));
        Run(1.2f);
    }

    [Fact]
    public void WashCleansCarrotThenPotatoAndDoesTool1()
    {
        Open(0);
        UseTool(0);
        var p = Find<WashVegetablePopupController>();
        Assert.True(p.handTip.gameObject.activeSelf);
        Image dirt = Dirt(p.toolCarrot).GetComponent<Image>();
        // The carrot is expected to stay at W; one sponge pass halves the dirt alpha and returns
        // the sponge to x 968, and the tap then clears the dirt and removes the carrot within 5 s.
        Drag(p.toolCarrot.position, W);
        Run(1.5f);
        Assert.Equal(W, p.toolCarrot.position);
        Sponge(p);
        Assert.Equal(0.5f, dirt.color.a, 3);
        Assert.Equal(968, p.toolSponge.anchoredPosition.x, 3);
        Tap(p.tap);
        Run(5);
        Assert.Equal(0, dirt.color.a);
        Assert.True(p.toolCarrot == null);
        Drag(p.toolPotato.position, W);
        Run(1.5f);
        // A short sponge drag that misses the potato is expected to leave the sponge at x 200 and
        // the tap not clickable.
        Drag(p.toolSponge.position, p.toolSponge.position + new Vector3(0, 1));
        Run(1.2f);
        Assert.True(p.toolSponge != null && !p.tap.raycastTarget);
        Assert.Equal(200, p.toolSponge.anchoredPosition.x, 3);
        Sponge(p);
        Tap(p.tap);
        Run(8);
        Assert.True(p == null);
        Assert.True(checks[0].Complete && checks[1].touchEnable);
    }

    [Fact]
    public void CutCarrotThenPeelAndCutPotatoAndDoesTool2()
    {
        Open(1);
        UseTool(1);
        var p = Find<CutVegetablePopupController>();
        Run(1);
        Drag(p.toolKnife.position, V);
        Run(0.6f);
        Assert.True(Is(p.carrot.GetComponent<Armature>(), "3"));
        Run(3);
        Assert.Equal(5.68f, p.carrot.position.x, 3);
        Drag(p.toolScraper.position, V);
        Run(1.2f);
        Assert.Equal(new Vector3(2, -2.5f), p.toolKnife.position);
        Drag(p.toolKnife.position, V);
        Run(5);
        Assert.True(p == null);
        Assert.True(checks[1].Complete && checks[2].touchEnable);
    }

    [Fact]
    public void SoupFiresAddsEachVegetableOnceAndDoesTool3()
    {
        // A temporary streaming-assets folder holds two empty vegetable files; the soup fact
        // expects each added vegetable to get a sprite from them.
        string old = Engine.streamingAssetsPath, dir = Engine.streamingAssetsPath = Path.GetTempPath() + "level4/";
        Directory.CreateDirectory(dir + "Level4/vegetables");
        foreach (char n in "12") File.WriteAllBytes(dir + "Level4/vegetables/vegetables_" + n + ".png", new byte[0]);
        Open(2);
        UseTool(2);
        var p = Find<MakeSoupPopupController>();
        // The switch tap, then four fire taps 0.5 s apart, fill the progress to 1.
        Tap(new Vector3(-3, 0));
        for (int i = 0; i < 4; i++)
        {
            Tap(Vector3.zero);
            Run(0.5f);
        }
        Assert.Equal(1, p.progress.fill.localScale.x);
        Run(1.5f);
        // Two taps on the first icon and one on the second must add exactly vegetable_1 and
        // vegetable_2.
        Tap(new Vector3(-1, -2.5f));
        Tap(new Vector3(-1, -2.5f));
        Tap(new Vector3(0, -2.5f));
        Run(1);
        Assert.Equal(new[] { "vegetable_1", "vegetable_2" }, p.vegetableContainer.Cast<Transform>().Select(t => t.name));
        Assert.NotNull(p.vegetableContainer.GetComponentInChildren<Image>().sprite);
        // (4, 3) hits Close; the soup must then be done with the next tool enabled.
        Tap(new Vector3(4, 3));
        Run(3);
        Assert.True(p == null);
        Assert.True(checks[2].Complete && checks[3].touchEnable);
        Assert.Equal(soupFrame, checks[2].GetComponent<Image>().sprite);
        Engine.streamingAssetsPath = old;
    }

    [Fact]
    public void SoupClosedWithoutVegetableLeavesTool3Undone()
    {
        Open(2);
        UseTool(2);
        // Closing at once, with no vegetable added, removes the popup but leaves the tool undone
        // and its frame unchanged.
        Tap(new Vector3(4, 3));
        Run(3);
        Assert.Null(Find<MakeSoupPopupController>());
        Assert.False(checks[2].Complete);
        Assert.NotEqual(soupFrame, checks[2].GetComponent<Image>().sprite);
    }

    [Fact]
    public void PourAnimatesThenFourthCountedTapDoesTool4()
    {
        Open(3);
        UseTool(3);
        var p = Find<PourSoupPopupController>();
        Assert.True(Is(p.lunchbox, "pour1"));
        Run(0.5f);
        Assert.True(Is(p.lunchbox, "pour2") && !p.clickTip.gameObject.activeSelf);
        Run(0.5f);
        Assert.True(p.clickTip.gameObject.activeSelf);
        // The second quick tap is expected not to count, so the fifth tap overall is the fourth
        // counted one; before it the popup stays open with the touch image at y -1.3.
        Tap(p.touchImage);
        Tap(p.touchImage);
        for (int i = 0; i < 2; i++) { Run(1.2f); Tap(p.touchImage); }
        Run(1.2f);
        Assert.True(p != null);
        Assert.Equal(-1.3f, p.touchImage.transform.position.y, 3);
        Tap(p.touchImage);
        Run(3);
        Assert.True(p == null);
        Assert.True(checks[3].Complete && checks[4].touchEnable);
    }

    [Fact]
    public void PizzaJigsawDoesTool5ThenFinishFeedsAllanAndCompletesLevel()
    {
        for (int i = 60; i < 63; i++) Clip("Vo/" + i, 1);
        Open(4);
        UseTool(4);
        var p = Find<JigsawSecondPopController>();
        Run(3);
        // Parts go to (-1, 1) and (1, 1); the count reads 2, then the popup closes and the tool is
        // done.
        for (int i = 0; i < 2; i++) Drag(p.topParts.GetChild(i).position, new Vector3(-1 + 2 * i, 1));
        Run(2.6f);
        Assert.Equal("2", p.currentText.text);
        Run(5);
        Assert.True(p == null && checks[4].Complete);
        // The ending destroys the hospital and shows Mia and Allan; 4 s later Allan plays
        // "3_speak" with Vo/61.
        Run(2.9f);
        Assert.True(view.finishHospital == null && view.finishMia.gameObject.activeSelf && view.finishAllan.gameObject.activeSelf);
        Run(4);
        Assert.True(Is(view.finishAllan, "3_speak") && AudioManager.Instance.transform.Cast<Transform>().Any(t => t.name == "Vo/61"));
        Run(4);
        var dish = view.orderPop.GetComponentInChildren<DisplaySpriteFrames>();
        // Before food k the dish shows frame k, and each food dropped on the mouth makes Allan
        // drink for the soup and eat for the rest.
        for (int k = 0; k < 4; k++)
        {
            Run(1);
            Assert.Equal(k, dish.displayIndex);
            Drag(view.foodTools[k].transform.position, new Vector3(3, 1));
            Run(0.6f);
            Assert.True(Is(view.finishAllan, k == 0 ? "drink" : "eat"));
        }
        // 10 s later map level 5 is unlocked, one level is counted as complete and the present
        // popup is shown.
        Run(10);
        Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Assert.NotNull(Find<PresentPopupController>());
    }
}
