/*
 * Drives the Level3 scene through its story, the opening nose tool and the five tools after it,
 * building every scene object by hand for each fact. Build sets the map level, registers sound
 * clips and the popup resources from Prefabs, then loads the scene with Level as the callback that
 * wires story, page manager, view, UI bars and tools into the fields below. OpenNose plays through
 * the story and the nose drag so a fact can start at any later tool. Sound is checked through On
 * and Heard, which look for an audio manager child named after the clip path.
 */
using System;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level3Tests : Scene
{
    /// <summary>
    /// Clip paths the facts listen for through On and Heard; Build passes both to Clip before every
    /// load.
    /// </summary>
    const string Phone = "Level3/phone_come", Cough = "Sounds/LV3/cough";
    /// <summary>
    /// Filled by Level on each load, so a second Build in one fact points them at the new scene's
    /// objects.
    /// </summary>
    CurePageManager pm; CureGameViewController view; Level3Story story; CureUIController ui;
    /// <summary>
    /// tool0 is dragged onto the nose to open it; t holds the later tools in use order, where index
    /// i matches view.tools[i] and the hover handler view.OnTool(i+1)Hover.
    /// </summary>
    CollisionTriggerTool tool0; CollisionTriggerTool[] t = new CollisionTriggerTool[5];
    /// <summary>
    /// bugs supplies the colliders of t[3], and facts compare each entry with null after it is
    /// picked.
    /// </summary>
    Transform nose, rinse, patch, slots; Armature bigNose, mia, allan, miaS; Transform[] bugs = new Transform[2];
    /// <summary>
    /// One sprite shared by both bugs, so a fact can use Assert.Same to check that the tweezer item
    /// shows that exact sprite.
    /// </summary>
    BottomText bottom; Sprite bugSprite = Spr();

    /// <summary>
    /// Each call makes a new sprite, so the two head icons in Level are distinct objects.
    /// </summary>
    static Sprite Spr() => Sprite.Create(null, new Rect(0, 0, 40, 40), Vector2.zero);

    /// <summary>
    /// The facts' animIndex values line up with positions in anims, such as 3 for Allan's "phone"
    /// and 2 for Mia's "happy".
    /// </summary>
    static Armature Arm(string name, Transform parent, params string[] anims)
    {
        GameObject go = Go(name, parent);
        Armature a = go.AddComponent<Armature>();
        a.anims = anims;
        a.animator = go.AddComponent<Animator>();
        return a;
    }

    /// <summary>
    /// Only direct children of the audio manager's transform are checked, and the name must equal
    /// path exactly.
    /// </summary>
    static bool On(string path) => AudioManager.Instance.transform.Cast<Transform>().Any(c => c.name == path);

    /// <summary>
    /// Steps 1/60 s per frame for seconds*60 frames, truncated to an int (1.2 gives 72), checking
    /// On each frame. Count walks the whole range, unlike Any, so the full span always elapses even
    /// once the clip is found; the first fact relies on this when it chains Heard(Cough, 11.3f) and
    /// Heard(Cough, 0.6f) into an 11.3 to 11.9 s window.
    /// </summary>
    static bool Heard(string path, float seconds) => Enumerable.Range(0, (int)(seconds * 60)).Count(i => { Engine.Step(1 / 60f); return On(path); }) > 0;

    /// <summary>
    /// The root gets a Canvas sorted at 100 and is registered under name; c returns its child "C",
    /// scaled to 0.01, which the caller hangs popup parts on, while T is added to the root itself.
    /// </summary>
    static T Popup<T>(string name, out RectTransform c) where T : Component
    {
        var root = new GameObject(name, typeof(RectTransform));
        root.AddComponent<Canvas>().sortingOrder = 100;
        c = Ui<RectTransform>("C", root.transform);
        c.localScale = Vector3.one * 0.01f;
        Engine.AddResource(name, root);
        return root.AddComponent<T>();
    }

    /// <summary>
    /// An 80 by 80 drag object at x, y whose drag triggerPos is the tool's own transform; cols are
    /// the only colliders the tool reacts to.
    /// </summary>
    static CollisionTriggerTool Drager(string name, Transform parent, float x, float y, params Collider2D[] cols)
    {
        var tool = Ui<UGUIDrag>(name, parent, x, y, 80, 80).gameObject.AddComponent<CollisionTriggerTool>();
        tool.colliders = cols;
        tool.drager.triggerPos = tool.transform;
        return tool;
    }

    /// <summary>
    /// Registers three popup resources: the nose jigsaw and a Left and a Right cure popup built
    /// identically apart from their names.
    /// </summary>
    static void Prefabs()
    {
        var j = Popup<JigsawSecondPopController>("JigsawNosePopup", out RectTransform c);
        j.topPartsPoints = Ui<RectTransform>("Points", c);
        j.bottomPartsPoints = Ui<RectTransform>("Slots", c);
        j.topParts = Ui<RectTransform>("Parts", c);
        // For i = 0 and 1, 200 * i - 100 gives x = -100 and 100: slots sit at y -200 with scale
        // 0.8, and parts start at y 100, each colliding with a box in Points at the same spot.
        for (int i = 0; i < 2; i++)
        {
            Ui<RectTransform>("P" + i, j.bottomPartsPoints, 200 * i - 100, -200).localScale = Vector3.one * 0.8f;
            var part = Drager("P" + i, j.topParts, 200 * i - 100, 100, Box("P" + i, j.topPartsPoints, 200 * i - 100, 100, 80));
            // part is declared inside the loop, so each listener passes its own part rather than
            // the last one.
            part.onHoverCollisionsEvt.AddListener(() => j.OnPartHover(part));
        }
        // One Text serves as both the current and the total count; the facts read only
        // currentText.
        j.currentText = j.totalText = Ui<Text>("Count", c, 400, 300, 1, 1);
        j.doneImage = Ui<Image>("Done", c, 0, 0, 1, 1);
        j.doneParticle = j.gameObject.AddComponent<ParticleSystem>();
        foreach (string side in new[] { "Left", "Right" })
        {
            var p = Popup<CureNosePopupController>("Cure" + side + "NosePopup", out c);
            Image box = Ui<Image>("Box", c, 100, 0, 200, 200);
            Ui<Image>("Blood", box.transform);
            // The laser reacts only to the Hole box inside Box; the laser fact finds it by the
            // path "Box/Hole" under the laser's parent.
            var laser = Drager("Laser", c, -300, 0, Box("Hole", box.transform, 0, 0, 100));
            laser.onHoverCollisionsEvt.AddListener(() => p.OnToolHover(laser));
            p.toolLaser = laser.transform;
            p.particle = p.gameObject.AddComponent<ParticleSystem>();
        }
    }

    /// <summary>
    /// For i = 1 to 6 this gives y = 200 down to -300 in steps of 100 at x -500 on firstBar, so it
    /// can only be used after Level has assigned ui.
    /// </summary>
    CollisionTriggerTool Tool(int i, params Collider2D[] cols) => Drager("Tool" + i, ui.firstBar, -500, 300 - 100 * i, cols);

    /// <summary>
    /// The map level, clips and resources are set before Load, and Level runs as the load callback;
    /// debug ends up in view.debugTest.
    /// </summary>
    void Build(int mapLevel, bool debug = true)
    {
        UnlockManager.instance.SetMapLevel(mapLevel);
        foreach (string s in new[] { Cough, Phone, "Vo/50" }) Clip(s, 1);
        Engine.AddResource("StarAnimImage", new GameObject("Star"));
        Engine.AddResource("PresentPopup", new GameObject("Present").AddComponent<PresentPopupController>().gameObject);
        Prefabs();
        Load("Level3", () => Level(debug));
    }

    void Level(bool debug)
    {
        RectTransform c = Canvas();
        story = Go("Story").AddComponent<Level3Story>();
        story.storyBgUp = Go("Up", story.transform, 0, 10).AddComponent<SpriteRenderer>();
        story.storyBgDown = Go("Down", story.transform, 0, -10).AddComponent<SpriteRenderer>();
        allan = story.allanArmature = Arm("Allan", story.storyBgUp.transform, "talk", "a1", "a2", "phone");
        allan.animator.AddState("phone", 3);
        miaS = story.miaArmature = Arm("MiaS", story.storyBgDown.transform, "m0", "talk", "m2");
        // Rows alternate speaker 1, 2, 1; the story fact expects speaker 1's lines in leftText and
        // speaker 2's in rightText.
        story.dialogueCsv = Csv("1,Vo/1,Hello", "2,Vo/2,Mia, my nose!", "1,Vo/3,Coming");
        story.headIcons = new[] { Spr(), Spr() };
        bottom = story.bottomText = Ui<BottomText>("Bottom", c, 0, -330, 300, 60);
        bottom.headIcon = Ui<Image>("Head", bottom.transform);
        bottom.leftText = Ui<Text>("L", bottom.transform);
        bottom.rightText = Ui<Text>("R", bottom.transform);
        bottom.btnNext = Ui<Button>("Next", bottom.transform, 100, 0, 40, 40);
        // Facts find this button with GameObject.Find("SkipBtn"), so the name must stay.
        Ui<Button>("SkipBtn", c, 450, 330).onClick.AddListener(story.SkipAll);

        GameObject vg = Go("View");
        view = vg.AddComponent<CureGameViewController>();
        pm = Go("PM").AddComponent<CurePageManager>();
        // One particle system serves all three page-manager particle slots.
        pm.levelfinishParticle = pm.quanpingParticle = pm.quanpingsmallParticle = vg.AddComponent<ParticleSystem>();
        pm.gameViewController = view;
        ui = pm.uiController = Go("UIC", c).AddComponent<CureUIController>();
        ui.btnHome = ui.btnStore = ui.btnMoregame = Ui<RectTransform>("Home", c);
        ui.firstBar = Ui<RectTransform>("Bar1", c, -90);
        Ui<RectTransform>("BarBg", ui.firstBar);
        ui.secondBar = Ui<RectTransform>("Bar2", c);
        Ui<RectTransform>("Content", Ui<RectTransform>("Viewport", Ui<RectTransform>("ScrollBar", ui.secondBar)));
        ui.SecondIcons = new RectTransform[0];
        ui.handTip = Ui<Image>("Hand", c).rectTransform;
        // With raycastTarget off, the hand tip does not catch pointer hits meant for the tools
        // beneath it.
        ui.handTip.GetComponent<Image>().raycastTarget = false;
        view.plate = Ui<TweezerPlate>("Plate", c, 190, 0);

        view.debugTest = debug;
        view.story = story;
        mia = view.mainArmature = Arm("Mia", vg.transform, "idle", "rinse", "happy");
        view.gameBg = Go("Bg", vg.transform);
        view.container = Go("Container", vg.transform).transform;
        // Open must stay the nose's first child, because the opening fact reads nose.GetChild(0)
        // and expects it active after the drag.
        nose = Box("Nose", view.container, 1, 0).transform;
        Go("Open", nose).SetActive(false);
        bigNose = view.bigNose = Arm("BigNose", view.container);
        // Starts at zero scale; the opening fact expects Vector3.one once the nose is opened.
        bigNose.transform.localScale = Vector3.zero;
        slots = Go("slots", bigNose.transform).transform;
        // Facts look these slots up by name with slots.Find, reading snot's alpha and each
        // magnifier's displayIndex.
        foreach (string s in new[] { "snot", "Magnifier_L", "Magnifier_R" }) Go("Show", Go(s, slots).AddComponent<Slot>().transform);
        patch = Box("Patch", slots, 0, -2.5f).transform;
        patch.gameObject.AddComponent<Slot>();
        Go("A", patch); Go("B", patch);
        // r and d become the sole colliders of t[0] and t[1].
        BoxCollider2D r = Box("Rinse", bigNose.transform, -1, 1), d = Box("Detect", bigNose.transform, 1, 1);
        rinse = r.transform;
        Go("Water", rinse).AddComponent<ParticleSystem>();
        view.bugs = Go("Bugs", bigNose.transform);
        // Bugs sit at x -0.5 and 0.5, y 2, each with a collider for the tweezers and the shared
        // sprite.
        for (int i = 0; i < 2; i++)
            (bugs[i] = Box("Bug" + i, view.bugs.transform, i - 0.5f, 2).transform).gameObject.AddComponent<SpriteRenderer>().sprite = bugSprite;

        tool0 = Tool(1, nose.GetComponent<Collider2D>());
        tool0.onHoverCollisionsEvt.AddListener(() => view.OnTool0Hover(tool0));
        t[0] = Tool(2, r);
        t[1] = Tool(3, d);
        // The detect fact reaches Reticle as t[1].GetChild(0).GetChild(0) and expects it active
        // after the drag, so Lens must be t[1]'s first child.
        Go("Reticle", Go("Lens", t[1].transform).transform).SetActive(false);
        // Both holes belong to one tool; the laser fact expects the hole touched to pick the Left
        // or Right popup by its last letter.
        t[2] = Tool(4, Box("Hole_L", bigNose.transform, -1, -1), Box("Hole_R", bigNose.transform, 1, -1));
        t[3] = Tool(5, bugs.Select(b => b.GetComponent<Collider2D>()).ToArray());
        Armature tw = Arm("Tw", t[3].transform, "idle", "pick");
        tw.animator.AddState("pick", 0.2f);
        tw.gameObject.AddComponent<TweezerLogic>().tweezerItemImage = Ui<Image>("Item", tw.transform);
        // The tweezer fact expects the container at scale 1.8 while the tool is held, and back to
        // 1 afterwards.
        t[3].m_OnToolStart.AddListener(view.ZoomInBody);
        t[4] = Tool(6, patch.GetComponent<Collider2D>());
        Arm("Cloth", t[4].transform, "idle", "wipe");
        // Ordered to match t, so hovers[i] handles t[i].
        Action<CollisionTriggerTool>[] hovers = { view.OnTool1Hover, view.OnTool2Hover, view.OnTool3Hover, view.OnTool4Hover, view.OnTool5Hover };
        view.tools = new UIToolCompleteCheck[5];
        for (int i = 0; i < 5; i++)
        {
            // k and h are copied per iteration because a lambda capturing the for-loop variable i
            // would see its final value 5 and index past both arrays.
            var k = t[i];
            var h = hovers[i];
            k.onHoverCollisionsEvt.AddListener(() => h(k));
            view.tools[i] = k.gameObject.AddComponent<UIToolCompleteCheck>();
            view.tools[i].doneImage = Ui<Image>("Done", k.transform);
            // Only t[0] starts touchable.
            view.tools[i].touchEnable = i == 0;
        }
        // Hidden until the story ends; the first fact expects mia and gameBg active right after
        // Skip.
        foreach (GameObject g in new[] { t[0].gameObject, mia.gameObject, view.gameBg, view.bugs, vg }) g.SetActive(false);
    }

    // Opens the nose, then finishes the tools before the given one and enables it, as
    // SetToolDone leaves them.
    void OpenNose(int tool = 0)
    {
        Build(3);
        Engine.Run(3.5f);
        Drag(tool0.transform.position, nose.position);
        Engine.Run(1);
        // With tool = 0 this loop and the next line do nothing; tool = 3 completes tools 0 to 2
        // and enables tool 3.
        for (int i = 0; i < tool; i++) view.tools[i].SetComplete();
        if (tool > 0) view.tools[tool].SetTouchEnable(true);
    }

    /// <summary>
    /// view.tools[i] sits on the same object as t[i].
    /// </summary>
    bool Done(int i) => view.tools[i].Complete;

    [Fact]
    public void LockedBelowMapLevel3ThenStorySkipsToMiaToolbarAndCoughs()
    {
        // At map level 2 the fact expects an IapPopUp and an inactive view; the second Build at
        // level 3 then replaces every field.
        Build(2, false);
        Engine.Run(1);
        Assert.NotNull(IapPopUp.Instance);
        Assert.False(view.gameObject.activeSelf);
        Build(3, false);
        Engine.Run(3);
        Assert.True(On(Phone));
        Tap(GameObject.Find("SkipBtn").transform);
        Assert.False(On(Phone) || bottom.gameObject.activeSelf);
        Assert.True(mia.gameObject.activeSelf && view.gameBg.activeSelf);
        Engine.Run(0.6f);
        // Compared with == null because Unity's overloaded == reports a destroyed object as null.
        Assert.True(story.storyBgDown == null);
        Assert.False(Heard(Cough, 11.3f));
        Assert.Equal(-4.15f, tool0.transform.position.x, 2);
        Assert.True(Heard(Cough, 0.6f));
    }

    [Fact]
    public void SkipDuringTheSlideInLeavesThePhoneSilent()
    {
        // Skipping 0.2 s into the slide-in must keep the phone clip from ever starting, even 4 s
        // later.
        Build(3, false);
        Engine.Run(0.2f);
        Tap(GameObject.Find("SkipBtn").transform);
        Engine.Run(4);
        Assert.False(On(Phone));
    }

    [Fact]
    public void StoryPlaysThePhoneThenOneLinePerNextWithAlternatingSpeakers()
    {
        Build(3, false);
        // After 0.7 s the top background is expected at y 0 with Allan on his "phone" animation,
        // index 3.
        Engine.Run(0.7f);
        Assert.Equal(0, story.storyBgUp.transform.localPosition.y, 3);
        Assert.Equal(3, allan.animIndex);
        Engine.Run(2.6f);
        // The phone is expected at 3.3 s and gone by 4.3 s, when the first line is shown with the
        // first head icon.
        Assert.True(On(Phone));
        Engine.Run(1);
        Assert.False(On(Phone));
        Assert.Equal("Hello", bottom.leftText.text);
        Assert.Same(story.headIcons[0], bottom.headIcon.sprite);
        Assert.Equal(1, miaS.animIndex);
        Tap(bottom.btnNext);
        Engine.Run(0.3f);
        Assert.Equal("Mia, my nose!", bottom.rightText.text);
        Assert.Equal(0, allan.animIndex);
        Tap(bottom.btnNext);
        Engine.Run(0.3f);
        Assert.Equal("Coming", bottom.leftText.text);
        Assert.Equal(2, miaS.animIndex);
        Tap(bottom.btnNext);
        Assert.True(mia.gameObject.activeSelf);
        Engine.Run(0.6f);
        Assert.True(story.storyBgUp == null);
        int ends = 0;
        // The handler is attached only after the story ended, so any later fire would come from
        // the extra line below; none is expected.
        story.OnStoryEnd += () => ends++;
        bottom.ShowText("Later", true);
        Tap(bottom.btnNext);
        Assert.Equal(0, ends);
    }

    [Fact]
    public void OpeningTheNoseShowsBigNoseAndBugsAndEnablesRinseWithAHandTip()
    {
        // After opening, the Open child and bugs are shown and tool0 is destroyed; the rinse tool
        // and hand tip appear, and the tip is gone within 3.2 s.
        OpenNose();
        Assert.True(nose.GetChild(0).gameObject.activeSelf && view.bugs.activeSelf && tool0 == null);
        Assert.Equal(Vector3.one, bigNose.transform.localScale);
        Assert.True(t[0].gameObject.activeSelf && ui.handTip.gameObject.activeSelf);
        Engine.Run(3.2f);
        Assert.False(ui.handTip.gameObject.activeSelf);
    }

    [Fact]
    public void RinseShakesFiveSecondsWithWaterThenSnotFadesAndToolIsDoneAtHome()
    {
        OpenNose();
        Vector3 home = t[0].transform.position;
        ParticleSystem water = rinse.GetComponentInChildren<ParticleSystem>();
        // Timeline after the drop: at 0.5 s water plays, Mia is on "rinse" (index 1) and the tool
        // sits at the rinse x; at 4.7 s the tool is still not done; by 5.6 s water and rinse are
        // destroyed, snot alpha is 0 and the tool is home; by 6.5 s it is done.
        Drag(home, rinse.position);
        Engine.Run(0.5f);
        Assert.True(water.isPlaying);
        Assert.Equal(1, mia.animIndex);
        Assert.Equal(rinse.position.x, t[0].transform.position.x, 2);
        Engine.Run(4.2f);
        Assert.True(water != null && !Done(0));
        Engine.Run(0.9f);
        Assert.True(water == null && rinse == null);
        Assert.Equal(0, slots.Find("snot").GetComponent<Slot>().color.a, 2);
        Assert.Equal(home, t[0].transform.position);
        Engine.Run(0.9f);
        Assert.True(Done(0));
    }

    [Fact]
    public void DetectOpensTheJigsawWhichClosesOnlyWhenEverySlotIsFilled()
    {
        // The drag must show the reticle at once; the popup exists by 2.2 s, and 3 s later each
        // part is expected at its slot position.
        OpenNose(1);
        Drag(t[1].transform.position, bigNose.transform.Find("Detect").position);
        Assert.True(t[1].transform.GetChild(0).GetChild(0).gameObject.activeSelf);
        Engine.Run(2.2f);
        var j = UnityEngine.Object.FindObjectOfType<JigsawSecondPopController>();
        Engine.Run(3);
        Transform[] parts = j.topParts.Cast<Transform>().ToArray();
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(j.bottomPartsPoints.GetChild(i).localPosition, parts[i].localPosition);
            Transform to = j.topPartsPoints.GetChild(i);
            Drag(parts[i].position, to.position);
            Engine.Run(3);
            // Each placement raises the count to i + 1 and snaps the part to its point, but the
            // popup stays open and the tool undone until both are placed.
            Assert.Equal((i + 1).ToString(), j.currentText.text);
            Assert.Equal(to.position, parts[i].position);
            Assert.True(j != null && !Done(1));
        }
        Engine.Run(3.5f);
        Assert.True(j == null && Done(1));
    }

    [Fact]
    public void LaserOpensTheCloseUpByHoleNameAndIsDoneWhenBothHolesAreGone()
    {
        // For each side: the hole opens that side's popup, a held rub of 110 over the popup hole
        // removes hole, popup hole and popup, and sets that side's magnifier displayIndex to -1.
        // The right magnifier stays at 0 after the left side, and the tool is done only after the
        // right side.
        OpenNose(2);
        Vector3 home = t[2].transform.position;
        foreach (string side in new[] { "Left", "Right" })
        {
            Transform hole = bigNose.transform.Find("Hole_" + side[0]);
            Drag(home, hole.position);
            Engine.Run(1);
            var p = UnityEngine.Object.FindObjectOfType<CureNosePopupController>();
            Assert.Equal("Cure" + side + "NosePopup(Clone)", p.name);
            Transform h = p.toolLaser.parent.Find("Box/Hole");
            Drag(p.toolLaser.position, h.position, hold: true);
            Rub(h.position, 110);
            Engine.PointerUp(ScreenOf(h.position));
            Engine.Run(2);
            Assert.True(hole == null && h == null && p == null);
            Assert.Equal(-1, slots.Find("Magnifier_" + side[0]).GetComponent<Slot>().displayIndex);
            Assert.Equal(side == "Left" ? 0 : -1, slots.Find("Magnifier_R").GetComponent<Slot>().displayIndex);
            Assert.Equal(home, t[2].transform.position);
            Engine.Run(1);
            Assert.Equal(side == "Right", Done(2));
        }
    }

    [Fact]
    public void TweezersPickEachBugOntoThePlateAndAreDoneWhenNoBugIsLeft()
    {
        OpenNose(3);
        Vector3 home = t[3].transform.position;
        Image item = t[3].GetComponentInChildren<TweezerLogic>().tweezerItemImage;
        for (int i = 0; i < 2; i++)
        {
            // A held drag of 0.3 to the right starts the tool, which zooms the container;
            // releasing over bug i removes it within 0.6 s and puts its sprite on the tweezer
            // item.
            Drag(home, home + new Vector3(0.3f, 0), 2, hold: true);
            Engine.Run(0.5f);
            Assert.Equal(1.8f, view.container.localScale.x, 2);
            Engine.PointerMove(ScreenOf(bugs[i].position));
            Engine.PointerUp(ScreenOf(bugs[i].position));
            Engine.Run(0.6f);
            Assert.True(bugs[i] == null);
            Assert.Same(bugSprite, item.sprite);
            Engine.Run(2);
            // 190 matches the plate's x from Level; the tool is home, the zoom is undone, and the
            // tool is done only after the second bug.
            Assert.Equal(190, view.plate.GetComponent<RectTransform>().anchoredPosition.x, 1);
            Assert.Equal(home, t[3].transform.position);
            Assert.Equal(1, view.container.localScale.x, 2);
            Engine.Run(1.1f);
            Assert.Equal(i == 1, Done(3));
        }
    }

    [Fact]
    public void WipingClearsThePatchShrinksTheNoseAndAfterFiveToolsTheLevelCompletes()
    {
        OpenNose(4);
        // The progress bar is built after the nose opens; the fact expects its fill to reach 1
        // once the patch is wiped clear.
        var bar = Ui<ProgressIndicator>("Progress", null, 50, 0, 0, 0);
        RectTransform fill = bar.fill = Ui<RectTransform>("Fill", bar.transform);
        Slot s = patch.GetComponent<Slot>();
        Drag(t[4].transform.position, patch.position, hold: true);
        // A rub of 40 leaves the patch alpha between 0.5 and 0.7; 60 more clears it to 0.
        Rub(patch.position, 40);
        Assert.InRange(s.color.a, 0.5f, 0.7f);
        Rub(patch.position, 60);
        Engine.PointerUp(ScreenOf(patch.position));
        Assert.Equal(0, s.color.a);
        Assert.Equal(1, fill.localScale.x);
        Engine.Run(1.3f);
        // Then Mia plays "happy", the big nose is destroyed and Vo/50 is heard; 4.6 s later map
        // level 4 is unlocked, one level is counted as complete, the present popup is shown and no
        // cough follows for 12.5 s.
        Assert.Equal(2, mia.animIndex);
        Assert.True(bigNose == null);
        Assert.True(Heard("Vo/50", 1.2f));
        Assert.True(Done(4));
        Engine.Run(4.6f);
        Assert.Equal(4, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PresentPopupController>());
        Assert.False(Heard(Cough, 12.5f));
    }

    [Fact]
    public void LevelCompleteGoesToTheMapWhenEverythingIsBoughtAndNeverLowersTheMap()
    {
        // With the full version paid, completing at map level 5 must load MapPage within 3 s and
        // leave the unlocked level at 5 rather than lowering it to 4.
        UnlockManager.full_version = "full";
        PluginManager.Instance.MarkPaid("full");
        Engine.AddScene("MapPage", () => { });
        Build(5);
        pm.SetLevelComplete();
        Engine.Run(3);
        Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
        Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
    }
}
