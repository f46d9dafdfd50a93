/*
 * Tests for the bath level (level 2), built in code by Build and loaded through Level after the
 * unlocked map level is set. Begin skips the story and records the tool homes. Tool1, Shampoo,
 * Foam and Patches each assume the previous one ran, since tools unlock in order, so later tests
 * chain them. Count steps time frame by frame and counts new audio objects, which is how the laugh
 * timing is checked. The progress bar's fill scale is read as the current tool's progress.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Bone2D;

public class Level2Tests : Scene
{
    BathGameViewController view;
    BathUIController ui;
    BottomText text;
    Armature mia;
    Button skip;
    ProgressIndicator bar;
    /// <summary>
    /// Indexed by tool slot; checks covers all five slots.
    /// </summary>
    readonly UIToolCompleteCheck[] checks = new UIToolCompleteCheck[5];
    /// <summary>
    /// tools[2] stays null because slot 2 is the sponge, a FoamTool rather than a collision tool.
    /// </summary>
    readonly CollisionTriggerTool[] tools = new CollisionTriggerTool[5];
    FoamTool sponge;
    FoamCleanTool towel;
    CollisionTriggerTool cloth;
    Transform foam, body;
    Slot foamSlot;
    Slot[] patches;
    /// <summary>
    /// Tool positions captured by Begin after the bar has slid in; Hold drags from them.
    /// </summary>
    Vector3[] homes;

    /// <summary>
    /// Position of the body box that tools 0 and 1 and the cloth hover.
    /// </summary>
    static readonly Vector3 Body = new Vector3(2.5f, 1);

    void Build()
    {
        var page = Go("Page").AddComponent<BathPageManager>();
        page.levelfinishParticle = Go("F").AddComponent<ParticleSystem>();
        page.quanpingParticle = Go("Q").AddComponent<ParticleSystem>();
        page.quanpingsmallParticle = Go("Qs").AddComponent<ParticleSystem>();
        var canvas = Canvas();
        page.uiController = ui = canvas.gameObject.AddComponent<BathUIController>();
        ui.btnHome = Ui<RectTransform>("Home", canvas, -400, 400);
        ui.btnStore = Ui<RectTransform>("Store", canvas, -300, 400);
        ui.btnMoregame = Ui<RectTransform>("More", canvas, -200, 400);
        ui.firstBar = Ui<RectTransform>("FirstBar", canvas, -90, 0, 10, 10);
        Ui<RectTransform>("Bg", ui.firstBar);
        ui.secondBar = Ui<RectTransform>("SecondBar", canvas, -120, 0, 10, 10);
        Ui<RectTransform>("Content", Ui<RectTransform>("Viewport", Ui<RectTransform>("ScrollBar", ui.secondBar)));
        // The close button hides the second bar, which ends a shampoo choice.
        Ui<Button>("Close", ui.secondBar, 0, 300, 80, 80).onClick.AddListener(ui.HideSecondBar);
        var hand = Ui<Image>("Hand", canvas);
        hand.raycastTarget = false;
        ui.handTip = hand.rectTransform;
        ui.handTip.gameObject.SetActive(false);
        ui.shampoIcons = Ui<RectTransform>("Shampoos", canvas, 0, 0, 100, 300);
        ui.shampoIcons.gameObject.SetActive(false);
        bar = Ui<ProgressIndicator>("Progress", canvas, 0, 350);
        bar.fill = Ui<RectTransform>("Fill", bar.transform);

        text = Ui<BottomText>("BottomText", canvas, 0, -340, 600, 80);
        text.headIcon = Ui<Image>("Head", text.transform, -250, 0, 60, 60);
        text.leftText = Ui<Text>("Left", text.transform, 0, 0, 10, 10);
        text.rightText = Ui<Text>("Right", text.transform, 0, 0, 10, 10);
        text.btnNext = Ui<Button>("Next", text.transform, 250, 0, 60, 60);

        view = page.gameViewController = Go("View").AddComponent<BathGameViewController>();
        view.gameObject.SetActive(false);
        view.container = Go("Container", view.transform).transform;
        view.mainArmature = mia = Go("Mia", view.container).AddComponent<Armature>();
        mia.anims = Enumerable.Range(0, 11).Select(i => "a" + i).ToArray();
        mia.animator = mia.gameObject.AddComponent<Animator>();
        // Only a4, a5, a7 and a10 get timed states; the other names exist only in the list.
        foreach (int i in new[] { 4, 5, 7, 10 }) mia.animator.AddState("a" + i, 1);
        body = Box("Body", view.container, Body.x, Body.y, 1).transform;
        Go("Dress", body).SetActive(false);
        view.faceTarget = body;
        // Three patch slots: tool 3 clears the first two and tool 4 the third.
        patches = new[] { new Vector3(2, -1.5f), new Vector3(3, -1.5f), new Vector3(2.5f, -2.8f) }
            .Select((p, i) => Box("P" + i, view.container, p.x, p.y).gameObject.AddComponent<Slot>()).ToArray();
        foam = Go("Foam", view.container, 2.5f, 0).transform;

        for (int i = 0; i < 5; i++)
        {
            // The shampoo pours by Mia while the first bar is away (inactive), so it is not in that bar.
            var drag = i == 1 ? Ui<UGUIDrag>("Tool1", canvas, -215, 140, 80, 80) : Ui<UGUIDrag>("Tool" + i, ui.firstBar, -300, 250 - 110 * i, 80, 80);
            checks[i] = drag.gameObject.AddComponent<UIToolCompleteCheck>();
            checks[i].doneImage = Ui<Image>("Done", drag.transform, 0, 0, 20, 20);
            checks[i].touchEnable = i == 0;
            // The sponge slot gets a FoamTool below instead of a collision tool.
            if (i == 2) continue;
            var tool = tools[i] = drag.gameObject.AddComponent<CollisionTriggerTool>();
            tool.colliders = (i < 2 ? new Component[] { body } : i == 3 ? patches.Take(2).ToArray() : new[] { patches[2] })
                .Select(c => c.GetComponent<Collider2D>()).ToArray();
            // The array picks the hover handler by slot; entry 2 is never used because of the
            // continue. Each lambda captures its own tool.
            tool.onHoverCollisionsEvt.AddListener(new UnityAction[] {
                () => view.OnTool1Hover(tool), () => view.OnTool2Hover(tool), null,
                () => view.OnTool4Hover(tool), () => view.OnTool5Hover(tool) }[i]);
        }
        var bottle = Go("Bottle", tools[1].transform).AddComponent<Armature>();
        bottle.anims = new[] { "b0", "b1" };
        bottle.animator = bottle.gameObject.AddComponent<Animator>();
        bottle.animator.AddState("b1", 1);
        // The shampoo's foam slot has one child per shampoo; choosing icon 2 sets display index 2
        // and shows child 2.
        foamSlot = Go("bath foam_1", Go("slots", bottle.transform).transform).AddComponent<Slot>();
        for (int i = 0; i < 3; i++)
        {
            Go("Foam" + i, foamSlot.transform);
            Ui<ToolIconButton>("Shampoo" + i, ui.shampoIcons, 0, 100 - 100 * i, 90, 90).onClick.AddListener(view.OnShampooSelected);
        }

        view.tools = checks;
        view.spongeTool = sponge = checks[2].gameObject.AddComponent<FoamTool>();
        // The sponge checks hits at its own position.
        sponge.drager.triggerPos = sponge.transform;
        sponge.foamAddContainer = foam;
        // Four check points 0.6 apart, matching the bubble spots in Foam.
        sponge.checkData = Check(new Vector2(0, 0), new Vector2(0.6f, 0), new Vector2(0, -0.6f), new Vector2(0.6f, -0.6f));
        sponge.foamPrefab = Prefab("Bubble");
        sponge.onAddComplete = new UnityEvent();
        var towelDrag = Ui<UGUIDrag>("Towel", ui.firstBar, -300, 30, 80, 80);
        towelDrag.triggerPos = towelDrag.transform;
        // A 0.7 radius from (0,0) reaches points 0.6 away but not the diagonal at about 0.85.
        towelDrag.triggerRadius = 0.7f;
        view.towelTool = towel = towelDrag.gameObject.AddComponent<FoamCleanTool>();
        // The towel removes the sponge's bubbles.
        towel.foamTools = new[] { sponge };
        towel.onCleanComplete = new UnityEvent();
        towel.gameObject.SetActive(false);

        // The plate sits off screen at 190 under a root at x 600; it slides in to -180 once the
        // patches are done.
        var plate = view.plate = Ui<RectTransform>("Plate", Ui<RectTransform>("PlateRoot", canvas, 600, 0), 190, 0, 200, 200).gameObject.AddComponent<TweezerPlate>();
        cloth = Ui<UGUIDrag>("Cloth", plate.transform, 0, 0, 80, 80).gameObject.AddComponent<CollisionTriggerTool>();
        cloth.colliders = new[] { body.GetComponent<Collider2D>() };
        cloth.onHoverCollisionsEvt.AddListener(() => view.OnClothHover(cloth));

        var story = view.story = Go("Story").AddComponent<Level2Story>();
        story.bottomText = text;
        story.dialogueCsv = Csv("1,Vo/1,Bath time!", "2,Vo/2,Yes, Mia.", "1,Vo/3,Bubbles", "2,Vo/4,Hop in");
        // Heads alternate by speaker, as the story test checks with i % 2.
        story.headIcons = new[] { Sprite.Create(null, default, default), Sprite.Create(null, default, default) };
        story.storyArmature = mia;
        skip = Ui<Button>("SkipBtn", canvas, 450, 330, 80, 80);
        skip.onClick.AddListener(story.SkipAll);
        Prefab("StarAnimImage");
        Prefab("PresentPopup").gameObject.AddComponent<PresentPopupController>();
    }

    static Transform Prefab(string name)
    {
        var go = new GameObject(name);
        // The new object is registered under its name, and its transform is returned for further
        // setup.
        Engine.AddResource(name, go);
        return go.transform;
    }

    static ScribbleCheckData Check(params Vector2[] points)
    {
        // Check points go in as a list with a 50 by 50 grid.
        return new ScribbleCheckData { checkPoints = points.ToList(), gridSize = new Vector2(50, 50) };
    }

    void Level(int map)
    {
        // The unlocked map level is set before loading; at map 1 the level stays locked and offers
        // the purchase.
        UnlockManager.instance.SetMapLevel(map);
        Load("Level2", Build);
    }

    /// <summary>
    /// The text of whichever side is active, since only one speaker's text shows at a time.
    /// </summary>
    string Line { get { return (text.leftText.gameObject.activeSelf ? text.leftText : text.rightText).text; } }

    /// <summary>
    /// Playing sounds appear as children of the AudioManager named by clip path.
    /// </summary>
    bool Playing(string path) { return AudioManager.Instance.transform.Cast<Transform>().Any(t => t.name == path); }

    bool Anim(Armature a, string state) { return a.animator.GetCurrentAnimatorStateInfo(0).IsName(state); }

    void Begin()
    {
        Level(2);
        // 0.3 s lets the story start, then 2.5 s after the skip lets the bar slide in before homes
        // are read.
        Engine.Run(0.3f);
        Tap(skip);
        Engine.Run(2.5f);
        homes = checks.Select(c => c.transform.position).ToArray();
    }

    /// <summary>
    /// Keeps the pointer down so a test can rub or check hover before releasing.
    /// </summary>
    void Hold(int tool, Vector3 to) { Drag(homes[tool], to, 5, hold: true); }

    void Release(float wait)
    {
        Engine.PointerUp(ScreenOf(Vector3.zero));
        Engine.Run(wait);
    }

    [Fact]
    public void LockedLevelOffersThePurchaseAndOpenLevelPlaysStoryThenToolBar()
    {
        Level(1);
        Engine.Run(1);
        Assert.NotNull(IapPopUp.Instance);
        Assert.False(view.gameObject.activeSelf);
        Assert.Equal("", Line);
        Level(2);
        Engine.Run(0.3f);
        // At map 2 the level is open: no purchase popup, and the first line shows at once.
        Assert.True(IapPopUp.Instance == null);
        Assert.Equal("Bath time!", Line);
        Assert.False(ui.firstBar.gameObject.activeSelf);
        Tap(skip);
        Engine.Run(2.5f);
        Assert.True(ui.firstBar.gameObject.activeSelf);
        // After the skip the bar sits at x 85 and the home button drops to y -60.
        Assert.Equal(85, ui.firstBar.anchoredPosition.x, 1);
        Assert.Equal(-60, ui.btnHome.anchoredPosition.y, 1);
    }

    [Fact]
    public void StoryShowsALinePerNextWithBubblesAndHeadsThenSkipAllFreezes()
    {
        Clip("Sounds/LV2/thought_bubble", 0.2f);
        Level(2);
        string[] lines = { "Bath time!", "Yes, Mia.", "Bubbles", "Hop in" };
        for (int i = 0; i < 4; i++)
        {
            Engine.Run(0.3f);
            Assert.Equal(lines[i], Line);
            // The thought-bubble sound plays on the first three lines but not the last.
            Assert.Equal(i < 3, Playing("Sounds/LV2/thought_bubble"));
            Assert.Same(view.story.headIcons[i % 2], text.headIcon.sprite);
            // Mia plays a0 to a3 line by line, and each line stays put for a further second
            // without Next.
            Assert.True(Anim(mia, "a" + i));
            Engine.Run(1);
            Assert.Equal(lines[i], Line);
            if (i < 3) Tap(text.btnNext);
        }
        Tap(skip);
        // Skip All freezes Mia on a10 with speed 0 and hides the dialogue and skip button.
        Assert.True(Anim(mia, "a10"));
        Assert.Equal(0, mia.animator.speed);
        Assert.False(text.gameObject.activeSelf || skip.gameObject.activeSelf);
        Engine.Run(2.5f);
        Assert.True(ui.firstBar.gameObject.activeSelf);
    }

    [Fact]
    public void NextAfterTheLastLineEndsTheStoryWithoutFreezing()
    {
        Level(2);
        // Four lines plus one more Next end the story normally, so Mia's speed stays 1.
        for (int i = 0; i < 5; i++) { Engine.Run(0.3f); Tap(text.btnNext); }
        Engine.Run(2.5f);
        Assert.True(ui.firstBar.gameObject.activeSelf);
        Assert.Equal(1, mia.animator.speed);
    }

    void Tool1()
    {
        // Tool 1 is still locked and snaps home.
        Hold(1, Body);
        Release(0.5f);
        Assert.Equal(homes[1], tools[1].transform.position);
        Hold(0, Body);
        // Holding tool 0 over the body plays a10 at normal speed after the skip froze it.
        Assert.True(Anim(mia, "a10"));
        Assert.Equal(1, mia.animator.speed);
        Release(0.3f);
        // On release the tool parks one unit left of the body, returns home by 1.8 s and completes
        // 2 s later.
        Assert.Equal(Body.x - 1, tools[0].transform.position.x, 1);
        Engine.Run(1.5f);
        Assert.Equal(homes[0], tools[0].transform.position);
        Assert.False(checks[0].Complete);
        Engine.Run(2);
        Assert.True(checks[0].Complete && checks[0].doneImage.gameObject.activeSelf);
        Assert.True(checks[1].touchEnable);
    }

    [Fact]
    public void Tool1WaitsItsTurnThenHoversTheBodyAndIsDone() { Begin(); Tool1(); }

    void Shampoo()
    {
        Clip("Level2/laugh2", 1);
        Hold(1, Body);
        Release(2.5f);
        // The bottle parks at the body offset by (-1, -0.3) while the shampoo bar opens.
        Assert.Equal(Body + new Vector3(-1, -0.3f), tools[1].transform.position);
        Assert.True(ui.secondBar.gameObject.activeSelf && ui.shampoIcons.gameObject.activeInHierarchy);
        Tap(ui.shampoIcons.GetChild(2));
        Assert.Equal(2, foamSlot.displayIndex);
        Assert.True(foamSlot.transform.GetChild(2).gameObject.activeSelf && !foamSlot.transform.GetChild(0).gameObject.activeSelf);
        Tap(ui.secondBar.Find("Close"));
        // Closing the bar starts the pour: Mia plays a7 and the bottle plays b1, then Mia plays
        // a4.
        Assert.True(Anim(mia, "a7") && Anim(tools[1].GetComponentInChildren<Armature>(), "b1"));
        Engine.Run(2.5f);
        Assert.True(Anim(mia, "a4"));
        Engine.Run(3);
        Assert.True(checks[1].Complete && checks[2].touchEnable);
        Assert.Equal(homes[1], tools[1].transform.position);
    }

    [Fact]
    public void ShampooIsChosenPouredAndThenMiaLaughsEvery12Seconds()
    {
        Begin();
        Tool1();
        Shampoo();
        // No laugh in the first 7 s, then two in the next 13, consistent with a 12-second
        // interval.
        Assert.Equal(0, Count("Level2/laugh2", 7));
        Assert.Equal(2, Count("Level2/laugh2", 13));
    }

    int Count(string path, float seconds)
    {
        // Objects already present are seeded so that only sounds started during the window count.
        var seen = new HashSet<Transform>(AudioManager.Instance.transform.Cast<Transform>());
        int n = 0;
        // One 1/60 s step per frame, so 13 seconds gives 780 steps.
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.Step(1f / 60f);
            foreach (Transform t in AudioManager.Instance.transform)
                if (t.name == path && seen.Add(t)) n++;
        }
        return n;
    }

    /// <summary>
    /// Positions relative to the foam container, matching the sponge's check points.
    /// </summary>
    Vector3 At(float x, float y) { return foam.position + new Vector3(x, y); }

    void Foam()
    {
        Hold(2, At(0, 0));
        Assert.Equal(1, foam.childCount);
        // One of the four points gives 0.25 progress, shown scaled by 0.95 in the fill.
        Assert.Equal(0.25f / 0.95f, bar.fill.localScale.x, 3);
        foreach (var p in new[] { At(0.6f, 0), At(0, -0.6f), At(0.6f, -0.6f) }) Rub(p, 1);
        Assert.Equal(4, foam.childCount);
        // Four bubbles swap the sponge for the towel and show the hand hint.
        Assert.False(sponge.gameObject.activeSelf);
        Assert.True(towel.gameObject.activeSelf && ui.handTip.gameObject.activeSelf);
        Release(0.1f);
        Drag(towel.transform.position, At(0, 0), 5, hold: true);
        // The towel at (0,0) reaches three bubbles within 0.7, leaving 0.75; rubbing the diagonal
        // one clears the last.
        Assert.Equal(0.75f, bar.fill.localScale.x, 3);
        Assert.True(towel.gameObject.activeSelf);
        Rub(At(0.6f, -0.6f), 1);
        Assert.Equal(0, sponge.foamCount);
        Assert.False(towel.gameObject.activeSelf);
        Assert.True(sponge.gameObject.activeSelf);
        // With the foam gone the towel hides, and the sponge comes back to its home.
        Assert.Equal(homes[2], sponge.transform.position);
        Release(2);
        Assert.True(checks[2].Complete && checks[3].touchEnable);
        Assert.Equal(0, foam.childCount);
    }

    [Fact]
    public void SpongeFoamsTheBodyThenTheTowelWipesItAway() { Begin(); Tool1(); Shampoo(); Foam(); }

    void Patches()
    {
        Hold(3, patches[0].transform.position);
        Rub(patches[0].transform.position, 49);
        // 49 rubs halve the first patch and 109 clear it, giving 0.5 progress with one collider
        // left.
        Assert.Equal(0.5f, patches[0].color.a, 2);
        Rub(patches[0].transform.position, 60);
        Assert.Equal(0, patches[0].color.a);
        Assert.Equal(0.5f, bar.fill.localScale.x, 3);
        Assert.Equal(1, tools[3].targetColliderCount);
        Rub(patches[1].transform.position, 110);
        Release(0.6f);
        Assert.Equal(homes[3], tools[3].transform.position);
        Engine.Run(2);
        Assert.True(checks[3].Complete && checks[4].touchEnable);
        Hold(4, patches[2].transform.position);
        // Tool 4 has one patch; 99 rubs give half progress and 209 clear it.
        Rub(patches[2].transform.position, 99);
        Assert.Equal(0.5f, bar.fill.localScale.x, 2);
        Rub(patches[2].transform.position, 110);
        Assert.Equal(0, patches[2].color.a);
        Release(0.6f);
        Assert.Equal(homes[4], tools[4].transform.position);
        Engine.Run(2);
        Assert.True(checks[4].Complete);
    }

    [Fact]
    public void Tools4And5FadeTheirPatchesUntilNoneIsLeft() { Begin(); Tool1(); Shampoo(); Foam(); Patches(); }

    [Fact]
    public void ClothGoesOnAndTheLevelCompletesToThePresent()
    {
        Begin();
        Tool1();
        Shampoo();
        Foam();
        Patches();
        Engine.Run(1.6f);
        // After the patches, the plate slides in to x -180.
        Assert.Equal(-180, ((RectTransform)view.plate.transform).anchoredPosition.x, 1);
        Drag(cloth.transform.position, Body, 5, hold: true);
        Release(0.8f);
        // Dropping the cloth on the body turns on its Dress child.
        Assert.True(body.GetChild(0).gameObject.activeSelf);
        Engine.Run(1.6f);
        // Completion unlocks map level 3 and counts one finish; the present popup follows and
        // laughing stops.
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Engine.Run(2.1f);
        Assert.NotNull(Object.FindObjectOfType<PresentPopupController>());
        Assert.Equal(0, Count("Level2/laugh2", 13));
    }

    [Fact]
    public void FoamCompletesOnceAndStopsAddingOnThatFrameThenAWasherStartedEarlierReportsItsShare()
    {
        FoamTool tool = null;
        int done = 0;
        float progress = -1;
        Load("S", () =>
        {
            var c = Canvas();
            var drag = Ui<UGUIDrag>("Sponge", c, -300, 0);
            var washer = Ui<UGUIDrag>("Washer", c, -300, -200);
            washer.triggerPos = washer.transform;
            washer.triggerRadius = 0.1f;
            drag.triggerPos = drag.transform;
            tool = drag.gameObject.AddComponent<FoamTool>();
            tool.foamAddContainer = Go("Foam", null, 2, 0).transform;
            // The fourth point at x 3 is out of reach, and the complete rate 0.5 means two of four
            // points finish the foam.
            tool.checkData = Check(new Vector2(0, 0), new Vector2(0.2f, 0), new Vector2(-0.2f, 0), new Vector2(3, 0));
            tool.foamPrefab = Prefab("Bubble");
            tool.addFoamCompleteRate = 0.5f;
            tool.onAddComplete = new UnityEvent();
            tool.onAddComplete.AddListener(() => done++);
            washer.gameObject.AddComponent<FoamCleanTool>().foamTools = new[] { tool };
        });
        Drag(new Vector3(-3, 0), new Vector3(2, 0), 2, hold: true);
        // The drag gives two bubbles and fires completion once.
        Assert.Equal(1, done);
        Assert.Equal(2, tool.foamCount);
        Rub(new Vector3(2, 0), 2);
        // A further rub adds a third bubble without firing completion again.
        Assert.Equal(3, tool.foamCount);
        Assert.Equal(1, done);
        // The listener keeps only the washer's progress.
        Messenger.AddListener<string, float>("event_set_progress_indicator_progress", (n, x) => { if (n == "Washer") progress = x; });
        Engine.PointerUp(ScreenOf(new Vector3(2, 0)));
        Engine.Run(1);
        Drag(new Vector3(-3, -2), new Vector3(1.8f, 0));
        Assert.Equal(2, tool.foamCount);
        // The 0.1-radius washer removes one of the three bubbles, reporting 1/3.
        Assert.Equal(1 / 3f, progress, 3);
    }
}
