/*
 * Tests for level 5 of the cinema game. Build, passed to Load by Begin, creates the whole scene
 * graph and stores the objects the tests check in the class fields. These are the page manager,
 * view and UI controllers, story and finish-story players, armatures, the five bar tools and the
 * hidden cola tools. Each test first calls Begin, or Ready, which also plays the three story
 * lines. It then drives input with Tap, Drag and Engine.Run and asserts on animation indices,
 * active flags, texts and sounds. A popup is built inside its test and registered with Shown
 * before the bar tool that opens it is used.
 */
using System;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level5Tests : Scene
{
    CinemaGameViewController view;
    CinemaUIController ui;
    BottomText bt;
    /// <summary>
    /// One slot per bar tool, filled by BarTool(i, ...): 0 popcorn, 1 cola, 2 candy, 3 horn, 4
    /// glasses; the same array is handed to view.tools.
    /// </summary>
    UIToolCompleteCheck[] tools = new UIToolCompleteCheck[5];
    Armature main, mia, student, allan;
    GameObject arms;

    /// <summary>
    /// Each animation name becomes an Animator state, and the same array is kept on the armature.
    /// The order given here is the order the tests' animIndex checks use: for Main, 0 is drinkA, 1
    /// drinkM and 3 eat.
    /// </summary>
    static Armature Arm(string name, Transform p, params string[] anims)
    {
        GameObject go = Go(name, p);
        Animator an = go.AddComponent<Animator>();
        foreach (string a in anims) an.AddState(a, 1);
        Armature arm = go.AddComponent<Armature>();
        arm.animator = an;
        arm.anims = anims;
        return arm;
    }

    static RectTransform R(string n, Transform p, float x = 0, float y = 0) { return Ui<RectTransform>(n, p, x, y); }

    // A popup prefab: the popup grows its root to scale 1, so its UI sits on a child Canvas.
    static T Pop<T>(string name, out RectTransform c) where T : BasePopUp
    {
        T pop = Go(name).AddComponent<T>();
        c = Canvas("C");
        c.SetParent(pop.transform, false);
        // The popup's own canvas gets sorting order 10, separate from the scene canvas made in
        // Build.
        c.GetComponent<Canvas>().sortingOrder = 10;
        return pop;
    }

    static T Shown<T>(T prefab) where T : BasePopUp
    {
        // Only registers the prefab under its name as a resource. Tests look the opened popup up
        // again with FindObjectOfType instead of keeping this reference.
        Engine.AddResource(prefab.name, prefab.gameObject);
        return prefab;
    }

    static CollisionTriggerTool Tool(string name, Transform p, float x, float y, params Collider2D[] targets)
    {
        // A 60×60 draggable UI element whose collision trigger checks against the given target
        // colliders.
        var t = Ui<UGUIDrag>(name, p, x, y, 60, 60).gameObject.AddComponent<CollisionTriggerTool>();
        t.colliders = targets;
        return t;
    }

    CollisionTriggerTool BarTool(int i, bool click, Action<CollisionTriggerTool> act, params Collider2D[] targets)
    {
        // Tools stack down the first bar at x −450, from y 250 for tool 0 to y −230 for tool 4,
        // 120 apart.
        CollisionTriggerTool t = Tool("Tool" + i, ui.firstBar, -450, 250 - 120 * i, targets);
        var c = tools[i] = t.gameObject.AddComponent<UIToolCompleteCheck>();
        c.clickTool = click;
        // Only tool 0 starts touch-enabled; Ready switches on the one under test directly.
        c.touchEnable = i == 0;
        c.doneImage = Ui<Image>("Done", t.transform);
        (click ? c.OnClickToolClick : t.onHoverCollisionsEvt).AddListener(() => act(t));
        return t;
    }

    static ParticleSystem Ps() { return Go("Ps").AddComponent<ParticleSystem>(); }

    /// <summary>
    /// A playing sound shows up as a child of the AudioManager named by its path, so this checks
    /// for such a child.
    /// </summary>
    static bool Playing(string path) { return AudioManager.Instance.transform.Cast<Transform>().Any(t => t.name == path); }

    /// <summary>
    /// Throws if the path does not exist under the component, so a wrong slot name fails the test
    /// instead of reading false.
    /// </summary>
    static bool On(Component c, string path) { return c.transform.Find(path).gameObject.activeSelf; }

    /// <summary>
    /// Passed to Load as the scene builder. The view object, the game armatures and both cola tools
    /// start inactive, and the level's own code has to switch them on.
    /// </summary>
    void Build()
    {
        RectTransform canvas = Canvas();
        var pm = Go("PM").AddComponent<CinemaPageManager>();
        pm.levelfinishParticle = Ps();
        pm.quanpingParticle = Ps();
        pm.quanpingsmallParticle = Ps();
        view = pm.gameViewController = Go("View").AddComponent<CinemaGameViewController>();
        view.gameObject.SetActive(false);
        ui = pm.uiController = Go("UI", canvas).AddComponent<CinemaUIController>();
        // Home, store and more-game buttons share one placeholder rect.
        ui.btnHome = ui.btnStore = ui.btnMoregame = R("Btn", canvas);
        ui.firstBar = R("FirstBar", canvas, -300);
        R("Bg", ui.firstBar);
        ui.secondBar = R("SecondBar", canvas, -300);
        R("Content", R("Viewport", R("ScrollBar", ui.secondBar)));
        Ui<Button>("Close", ui.secondBar, -450, -250).onClick.AddListener(ui.HideSecondBar);
        ui.popcornIcons = R("Icons", canvas);
        // Three popcorn choices at y 200, 80 and −40; each calls view.ChangePopcorn, and the
        // popcorn test picks child 2.
        for (int i = 0; i < 3; i++) Ui<ToolIconButton>("Icon" + i, ui.popcornIcons, -450, 200 - 120 * i).onClick.AddListener(view.ChangePopcorn);
        Image hand = Ui<Image>("Hand", canvas);
        hand.raycastTarget = false;
        ui.handTip = hand.rectTransform;
        R("CandyBoxParent", canvas);

        bt = Ui<BottomText>("BottomText", canvas, 400, -330);
        bt.headIcon = Ui<Image>("Head", bt.transform);
        bt.leftText = Ui<Text>("L", bt.transform);
        bt.rightText = Ui<Text>("R", bt.transform);
        bt.btnNext = Ui<Button>("Next", bt.transform);

        var story = view.story = Go("Story").AddComponent<Level5Story>();
        story.bottomText = bt;
        // Three story lines, one shown per Next; the third carries the voice after which the laugh
        // sound is checked.
        story.dialogueCsv = Csv("1,Vo/a,Hi", "2,Vo/b,Yes", "1,Vo/c,Ha");
        story.headIcons = new Sprite[0];
        story.mainArmature = mia = Arm("Mia", null);
        story.storyBg = Go("StoryBg").AddComponent<SpriteRenderer>();
        var fin = view.finishStory = Go("Fin").AddComponent<Level5FinishStory>();
        fin.enabled = false;
        fin.bottomText = bt;
        fin.dialogueCsv = Csv("2,Vo/x,Bye", "1,Vo/y,End");
        fin.headIcons = new Sprite[0];
        fin.mainArmature = view.finishArmature = Arm("FinishArm", null);
        view.finishArmature.gameObject.SetActive(false);
        (view.finishBgs = Go("FinishBgs")).SetActive(false);

        arms = view.gameArmatures = Go("GameArms");
        main = view.mainArmature = Arm("Main", arms.transform, "drinkA", "drinkM", "idle", "eat");
        // Main starts fully transparent; the story test expects it white once the story ends.
        main.color = Color.clear;
        Transform slots = Go("slots", main.transform).transform;
        var pop = Go("popcup_1", slots).AddComponent<DisplayGameObjects>();
        for (int i = 0; i < 3; i++) Go("Pop" + i, pop.transform);
        // Each glasses slot holds a hidden child G, which the glasses test expects switched on
        // afterwards.
        foreach (string g in new[] { "A3dglass", "M3dglass" }) Go("G", Go(g, slots).AddComponent<Slot>().transform).SetActive(false);
        // Mouth colliders at (−1, 1) and (1, 1); the cola tools made below hover them.
        Collider2D allanM = Box("AllanMouth", arms.transform, -1, 1), miaM = Box("MiaMouth", arms.transform, 1, 1);
        view.allanMouth = allanM.transform;
        view.miaMouth = miaM.transform;
        allanM.gameObject.AddComponent<SpriteRenderer>();
        miaM.gameObject.AddComponent<SpriteRenderer>();
        student = Arm("student", arms.transform, "idle", "r1", "r2");
        allan = Arm("allan", arms.transform, "idle", "r1", "r2");
        // Reaction targets for the horn: the student's box at (2, 2) and Allan's at (−2, 2), which
        // the horn test drags to.
        Collider2D sm = Box("SM", student.transform, 2, 2), am = Box("AM", allan.transform, -2, 2);
        arms.SetActive(false);

        BarTool(0, true, view.OnClickPopcorn);
        BarTool(1, true, view.OnClickCola);
        // The candy tool's target sits at (3, −1), where the candy popup's can is later expected
        // to move; the hover event is sent once only.
        BarTool(2, false, view.OnTool3HoverTarget, Box("CandyTarget", null, 3, -1)).sendHoverEvtOnce = true;
        // The horn tool carries its own armature with blow and stop animations.
        Arm("Horn", BarTool(3, false, view.OnTool4HoverTarget, sm, am).transform, "blow", "stop");
        BarTool(4, true, view.OnClickGlasses);
        view.tools = tools;

        // One cola tool per mouth, each hovering only its own mouth's collider. Both stay hidden
        // until the cola popup finishes.
        CollisionTriggerTool ca = Tool("ToolColaAllen", canvas, -100, -200, allanM), cm = Tool("ToolColaMia", canvas, 100, -200, miaM);
        ca.onHoverCollisionsEvt.AddListener(() => view.OnColaHoverMouth(ca));
        cm.onHoverCollisionsEvt.AddListener(() => view.OnColaHoverMouth(cm));
        cm.GetComponent<Image>().raycastTarget = false;
        view.toolAllanCola = (RectTransform)ca.transform;
        view.toolMiaCola = (RectTransform)cm.transform;
        ca.gameObject.SetActive(false);
        cm.gameObject.SetActive(false);

        Engine.AddResource("StarAnimImage", Go("Star"));
    }

    /// <summary>
    /// The map level is set before Load so the level's lock check sees it. Level 4 is used to make
    /// level 5 locked.
    /// </summary>
    void Begin(int mapLevel = 5)
    {
        UnlockManager.instance.SetMapLevel(mapLevel);
        Load("Level5", Build);
        Engine.Run(1);
    }

    void Next() { Tap(bt.btnNext); Engine.Run(0.4f); }

    // The story played through and the tool bar in; tool i enabled as the one before it would.
    void Ready(int i)
    {
        Begin();
        // One Next per story line, then four seconds for the armatures and the tool bar to arrive.
        for (int n = 0; n < 3; n++) Next();
        Engine.Run(4);
        tools[i].SetTouchEnable(true);
    }

    // A click tool fires when a touch on it starts to move.

    [Fact]
    public void StoryPlaysLineByLineThenTheArmaturesAndTheToolBarCome()
    {
        Begin();
        Assert.Equal("Hi", bt.rightText.text);
        // Mia has reached this x after the first second of the story.
        Assert.Equal(7.68f, mia.transform.localPosition.x, 2);
        Next();
        Assert.Equal("Yes", bt.leftText.text);
        Assert.False(Playing("Sounds/LV5/laugh2"));
        Next();
        Assert.Equal("Ha", bt.rightText.text);
        Assert.True(Playing("Sounds/LV5/laugh2"));
        Next();
        // One second after the last line the armatures are shown but the bar is still hidden; it
        // appears 1.2 s later.
        Engine.Run(1);
        Assert.True(arms.activeSelf);
        Assert.Equal(Color.white, main.color);
        Assert.False(mia.gameObject.activeSelf);
        Assert.False(ui.firstBar.gameObject.activeSelf);
        Engine.Run(1.2f);
        Assert.True(ui.firstBar.gameObject.activeSelf);
    }

    [Fact]
    public void LockedLevelOffersThePurchaseBeforeTheStory()
    {
        // With this value set and the map at level 4, the purchase popup opens and no story line
        // is shown.
        UnlockManager.all_level = "levels";
        Begin(4);
        Assert.NotNull(IapPopUp.Instance);
        Assert.Equal("", bt.rightText.text);
    }

    [Fact]
    public void PopcornChosenInTheBarIsEatenAndTheToolIsDone()
    {
        Ready(0);
        Tap(tools[0]);
        Engine.Run(2.3f);
        // Icon 2 matches slot child Pop2; closing the second bar starts the eat animation, index
        // 3.
        Tap(ui.popcornIcons.GetChild(2));
        Tap(ui.secondBar.Find("Close"));
        Assert.Equal(3, main.animIndex);
        Assert.True(On(main, "slots/popcup_1/Pop2"));
        Assert.False(tools[0].Complete);
        // The tool only completes after the eating time has passed.
        Engine.Run(3);
        Assert.True(tools[0].Complete);
    }

    [Fact]
    public void ColaIsMadeAndBothCupsAreDrunkBeforeTheToolIsDone()
    {
        Ready(1);
        var pop = Pop<MakeColaPopupController>("MakeColaPopup", out RectTransform c);
        // Cup target at x 100 with the lid target 60 above it, both 80 in size.
        Collider2D place = Box("Place", c, 100, 0, 80), top = Box("Top", place.transform, 0, 60, 80);
        CollisionTriggerTool cup = Tool("Cup", c, 468, 0, place), lid = Tool("Lid", c, 468, 200, top);
        cup.onHoverCollisionsEvt.AddListener(() => pop.OnColaCupHoverTarget(cup));
        lid.onHoverCollisionsEvt.AddListener(() => pop.OnColaCupLidHoverTarget(lid));
        Arm("Pour", cup.transform, "pour");
        cup.gameObject.SetActive(false);
        lid.gameObject.SetActive(false);
        pop.toolColaCup = (RectTransform)cup.transform;
        pop.toolColaCupLid = (RectTransform)lid.transform;
        Image add = Ui<Image>("Add", c, 300, -200);
        add.raycastTarget = false;
        add.gameObject.AddComponent<DisplaySpriteFrames>();
        add.gameObject.AddComponent<Button>().onClick.AddListener(() => pop.OnAddColaClick(add));
        pop.addColaButton = add.rectTransform;
        (pop.handTip = R("Hand", c)).gameObject.SetActive(false);
        (pop.handClickTip = R("Click", c)).gameObject.SetActive(false);
        pop.addColaPos = R("AddPos", c);
        pop.doneParticle = Ps();
        Shown(pop);

        Tap(tools[1]);
        Engine.Run(1);
        pop = UnityEngine.Object.FindObjectOfType<MakeColaPopupController>();
        Tap(pop.addColaButton);
        // The cup is dragged to world (1, 0), the place target at one world unit per hundred
        // canvas units.
        Drag(pop.toolColaCup.position, new Vector3(1, 0));
        Engine.Run(0.6f);
        Assert.True(pop.handClickTip.gameObject.activeSelf);
        Tap(pop.addColaButton);
        Engine.Run(1.7f);
        Drag(pop.toolColaCupLid.position, new Vector3(1, 0.6f));
        Engine.Run(3);
        // Unity's overloaded equality reports a destroyed popup as null.
        Assert.True(pop == null);
        Assert.Equal(new Vector3(-1, -2), view.toolAllanCola.position);
        Drag(view.toolAllanCola.position, view.allanMouth.position);
        Engine.Run(0.6f);
        // Allan drinking plays drinkA (0); the tool stays incomplete until Mia's cup is drunk too
        // (drinkM, 1).
        Assert.Equal(0, main.animIndex);
        Engine.Run(6);
        Assert.False(tools[1].Complete);
        Drag(view.toolMiaCola.position, view.miaMouth.position);
        Engine.Run(0.6f);
        Assert.Equal(1, main.animIndex);
        Engine.Run(5);
        Assert.True(tools[1].Complete);
        Assert.True(ui.firstBar.gameObject.activeSelf);
    }

    [Fact]
    public void SevenCandiesInTheCanCloseTheBoxWhichGrowsIntoTheScene()
    {
        Ready(2);
        // Seven candies and a can whose collider all of them target.
        var pop = Pop<ChooseCandyPopupController>("ChooseCandyPopup", out RectTransform c);
        pop.trashCan = R("Can", c, -468, -100);
        Collider2D can = Box("CanCol", pop.trashCan, 0, 0, 150);
        pop.candyBox = Arm("Box", c, "open", "close");
        pop.doneParticle = Ps();
        for (int i = 0; i < 7; i++)
        {
            // Candy i sits at x −400 + 100·i, y 200, so the drag at world (−4 + i, 2) picks it up;
            // candy 3, for example, is at (−1, 2).
            CollisionTriggerTool k = Tool("Candy" + i, c, -400 + 100 * i, 200, can);
            k.onHoverCollisionsEvt.AddListener(() => pop.OnCandyHoverTrashCan(k));
        }
        Shown(pop);

        Drag(tools[2].transform.position, new Vector3(3, -1));
        Engine.Run(2.2f);
        pop = UnityEngine.Object.FindObjectOfType<ChooseCandyPopupController>();
        Assert.Equal(new Vector3(3, -1), pop.trashCan.position);
        for (int i = 0; i < 7; i++)
        {
            // Before the seventh candy the can is still there and the popup still open.
            if (i == 6)
            {
                Engine.Run(2);
                Assert.True(pop != null && pop.trashCan.gameObject.activeSelf);
            }
            Drag(new Vector3(-4 + i, 2), new Vector3(3, -1));
        }
        Engine.Run(2);
        Assert.True(pop == null);
        // The popup is destroyed, but its managed fields remain readable; the box has been moved
        // under the scene's CandyBoxParent.
        Assert.Equal("CandyBoxParent", pop.candyBox.transform.parent.name);
        Engine.Run(3);
        // The box ends faded out and scaled to 30.
        Assert.Equal(0, pop.candyBox.color.a);
        Assert.Equal(30, pop.candyBox.transform.localScale.x, 2);
        Assert.True(tools[2].Complete);
    }

    [Fact]
    public void HornBlownAtEachTargetPlaysItsReactionAndTheTrumpet()
    {
        Ready(3);
        // Dropping the horn at (2, 2) hits the student's box and plays r2, index 2.
        Drag(tools[3].transform.position, new Vector3(2, 2));
        Engine.Run(0.6f);
        Assert.Equal(2, student.animIndex);
        Assert.True(Playing("Sounds/LV5/trumpet"));
        Engine.Run(3);
        Assert.False(Playing("Sounds/LV5/trumpet"));
        Engine.Run(1.5f);
        Assert.False(tools[3].Complete);
        // The second target, Allan's box at (−2, 2), completes the tool after its reaction.
        Drag(tools[3].transform.position, new Vector3(-2, 2));
        Engine.Run(1);
        Assert.Equal(1, allan.animIndex);
        Engine.Run(3);
        Assert.True(tools[3].Complete);
    }

    void Glasses()
    {
        var pop = Pop<JigsawSecondPopController>("JigsawGlassesPopup", out RectTransform c);
        pop.topPartsPoints = R("TopPts", c);
        pop.topParts = R("Top", c);
        pop.bottomPartsPoints = R("BottomPts", c);
        // One Text serves as both current and total counter.
        pop.currentText = pop.totalText = Ui<Text>("Count", c, 400, 300);
        (pop.doneImage = Ui<Image>("DoneImg", c)).raycastTarget = false;
        pop.doneParticle = Ps();
        for (int i = 0; i < 2; i++)
        {
            R("Part" + i, pop.bottomPartsPoints, 200 * i, -200);
            // Part i's target box is at x 200·i, y 100 under the top points; the drags below go
            // from the bottom point at y −200 to this box.
            CollisionTriggerTool part = Tool("Part" + i, pop.topParts, 200 * i, 100, Box("Pt", pop.topPartsPoints, 200 * i, 100, 80));
            part.onHoverCollisionsEvt.AddListener(() => pop.OnPartHover(part));
        }
        Shown(pop);
        Tap(tools[4]);
        Engine.Run(3.2f);
        Drag(new Vector3(0, -2), new Vector3(0, 1));
        Drag(new Vector3(2, -2), new Vector3(2, 1));
        // Six seconds lets the finished jigsaw close and the glasses appear.
        Engine.Run(6);
    }

    [Fact]
    public void GlassesJigsawDoneGivesBothCharacters3DGlasses()
    {
        Ready(4);
        Glasses();
        Assert.Null(UnityEngine.Object.FindObjectOfType<JigsawSecondPopController>());
        Assert.True(On(main, "slots/A3dglass/G") && On(main, "slots/M3dglass/G"));
        Assert.False(tools[4].Complete);
        Engine.Run(3);
        Assert.True(tools[4].Complete);
    }

    [Fact]
    public void FiveToolsDoneEndTheLevelAfterTheFinishStory()
    {
        // Registered so the popup shown after the level ends can be created.
        Engine.AddResource("PresentPopup", new GameObject("PresentPopup", typeof(PresentPopupController)));
        Ready(4);
        // With the first four tools marked complete, the glasses jigsaw is the last one to finish.
        for (int i = 0; i < 4; i++) tools[i].SetComplete();
        Glasses();
        Engine.Run(5);
        Assert.False(ui.firstBar.gameObject.activeSelf);
        // Finishing the level destroys both cola tools.
        Assert.True(view.toolAllanCola == null && view.toolMiaCola == null);
        Assert.False(arms.activeSelf);
        Assert.True(view.finishBgs.activeSelf && view.finishArmature.gameObject.activeSelf);
        Assert.Equal("Bye", bt.rightText.text);
        Next();
        Assert.Equal("End", bt.leftText.text);
        Next();
        // The last finish line unlocks map level 6 and counts one completed level.
        Assert.Equal(6, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Engine.Run(2);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PresentPopupController>());
    }

    [Fact]
    public void LevelDoneGoesToTheMapWhenEverythingIsBought()
    {
        // With the full version paid, finishing sends the game to MapPage after three seconds.
        UnlockManager.full_version = "full";
        PluginManager.Instance.MarkPaid("full");
        Engine.AddScene("MapPage", () => { });
        Begin();
        view.OnGameDone();
        Engine.Run(3);
        Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
    }
}
