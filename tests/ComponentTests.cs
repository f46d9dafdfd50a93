/*
 * Exercises single game components in a simulated scene: each test builds its objects in the Load
 * callback, assigns the fields a scene would normally supply, then drives the pointer and time
 * through Engine and the inherited Drag and Tap helpers and checks the state left behind. World
 * positions come from P, and UI positions are those times 100, matching the default camera's 768 /
 * (2 * 3.84) = 100 pixels per world unit.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class ComponentTests : Scene
{
    static Vector3 P(float x, float y = 0) { return new Vector3(x, y); }

    /// <summary>
    /// Places a draggable UI object at (x * 100, y * 100) under Canvas(), makes its own transform
    /// the trigger point with the given radius, and adds T to the same GameObject so the test
    /// reaches both through one object.
    /// </summary>
    static T Tool<T>(float x, float y = 0, float radius = 0) where T : Component
    {
        UGUIDrag drag = Ui<UGUIDrag>("Tool", Canvas(), x * 100, y * 100);
        drag.triggerPos = drag.transform;
        drag.triggerRadius = radius;
        return drag.gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Reads the values as x, y pairs, so it expects an even count; (0, 0, 0.3f, 0) gives two
    /// points. Grid size is fixed at 50 by 50.
    /// </summary>
    static ScribbleCheckData Points(params float[] xy)
    {
        var data = ScriptableObject.CreateInstance<ScribbleCheckData>();
        for (int i = 0; i < xy.Length; i += 2) data.checkPoints.Add(new Vector2(xy[i], xy[i + 1]));
        data.gridSize = new Vector2(50, 50);
        return data;
    }

    /// <summary>
    /// Registers a bare GameObject under the resource name Foam and returns its transform for the
    /// prefab fields.
    /// </summary>
    static Transform FoamPrefab()
    {
        var foam = new GameObject("Foam");
        Engine.AddResource("Foam", foam);
        return foam.transform;
    }

    [Fact]
    public void FoamGroupFillsInReachCompletesOnceAndRemoves()
    {
        FoamGroupTool tool = null;
        int complete = 0;
        Load("S", () =>
        {
            tool = Tool<FoamGroupTool>(-2);
            // Three points lie within 0.3 of the Foams container at (2, 0) and one lies 1.5 from
            // it; the test expects them placed from that container, so the held drag to x = 2
            // fills three and moving on to 3.5 fills the last.
            tool.checkData = Points(0, 0, 0.3f, 0, 0, 0.3f, 1.5f, 0);
            tool.foamPrefab = FoamPrefab();
            tool.foamAddContainer = Go("Foams", null, 2, 0).transform;
            // 3 of 4 points is exactly 0.75, so onAddComplete is expected on the third foam and
            // not again on the fourth.
            tool.addFoamCompleteRate = 0.75f;
            tool.onAddComplete = new UnityEvent();
            tool.onAddComplete.AddListener(() => complete++);
        });
        Drag(P(-2), P(2), hold: true);
        Assert.Equal(3, tool.foamCount);
        Assert.Equal(1, complete);
        Engine.PointerMove(ScreenOf(P(3.5f)));
        Engine.PointerUp(ScreenOf(P(3.5f)));
        Engine.Run(0.1f);
        Assert.Equal(4, tool.foamAddContainer.childCount);
        Assert.Equal(1, complete);
        // Takes the three foams within 0.5 of x = 2 and leaves the one at 3.5; both counts are
        // read after 0.3 s of frames.
        tool.RemoveFoam(P(2), 0.5f);
        Engine.Run(0.3f);
        Assert.Equal(1, tool.foamCount);
        Assert.Equal(1, tool.foamAddContainer.childCount);
    }

    [Fact]
    public void FoamCleanGroupCompletesOnTheLastFoam()
    {
        FoamCleanGroupTool cleaner = null;
        var foams = new FoamTool[2];
        int clean = 0;
        Load("S", () =>
        {
            Transform prefab = FoamPrefab();
            for (int i = 0; i < 2; i++)
            {
                FoamTool foam = foams[i] = Go("FoamTool").AddComponent<FoamTool>();
                foam.checkData = Points(0, 0);
                foam.foamPrefab = prefab;
                foam.foamAddContainer = Go("Foams", null, i * 2 - 1, 0).transform;
                foam.onAddComplete = new UnityEvent();
            }
            cleaner = Tool<FoamCleanGroupTool>(-3, -2, 0.5f);
            cleaner.foamTools = foams;
            cleaner.onCleanComplete = new UnityEvent();
            cleaner.onCleanComplete.AddListener(() => clean++);
        });
        foams[0].AddFoam(P(-1));
        foams[1].AddFoam(P(1));
        Drag(P(-3, -2), P(-1), hold: true);
        Assert.Equal(0, foams[0].foamCount);
        Assert.Equal(1, foams[1].foamCount);
        // Cleaning the first tool alone must not raise onCleanComplete; it waits for the last foam
        // of all tools.
        Assert.Equal(0, clean);
        Engine.PointerMove(ScreenOf(P(1)));
        Engine.Step(1 / 60f);
        Assert.Equal(0, foams[1].foamCount);
        Assert.Equal(1, clean);
    }

    [Fact]
    public void EraserDrawsOnInitedPaintersAndEndsOnRelease()
    {
        EarserTool eraser = null;
        RenderTexturePainter on = null, off = null;
        Load("S", () =>
        {
            eraser = Tool<EarserTool>(-2);
            // Puts the trigger point on a child 50 UI units above the tool, so a drag to (0, 0) is
            // expected to draw at world (0, 0.5).
            eraser.drager.triggerPos = Ui<RectTransform>("Tip", eraser.transform, 0, 50);
            on = Go("On").AddComponent<RenderTexturePainter>();
            off = Go("Off").AddComponent<RenderTexturePainter>();
            off.gameObject.SetActive(false);
            eraser.painterCanvas = new[] { on, off };
            eraser.dragingParticle = Go("Dust").AddComponent<ParticleSystem>();
        });
        Drag(P(-2), P(0));
        Assert.Equal(ScreenOf(P(0, 0.5f)), (Vector2)on.strokes[0].points[^1]);
        Assert.False(off.isInited);
        Assert.True(eraser.dragingParticle.isPlaying);
        // That drag ended with a release; half a second of frames stops the particle, and the next
        // drag adds a second stroke rather than extending the first.
        Engine.Run(0.5f);
        Assert.False(eraser.dragingParticle.isPlaying);
        Drag(P(-2), P(0));
        Assert.Equal(2, on.strokes.Count);
    }

    [Fact]
    public void ToolCheckShakesClicksAndMarksCompletion()
    {
        UIToolCompleteCheck check = null, touched = null;
        int clicks = 0;
        Load("S", () =>
        {
            check = Tool<UIToolCompleteCheck>(-2);
            check.doneImage = Ui<Image>("Done", check.transform);
            check.OnClickToolClick.AddListener(() => clicks++);
            UITouchScale touch = Ui<UITouchScale>("Touch", Canvas(), 200, 0);
            (touched = touch.gameObject.AddComponent<UIToolCompleteCheck>()).doneImage = Ui<Image>("Done", touch.transform);
        });
        RectTransform rt = (RectTransform)check.transform;
        Vector2 home = rt.anchoredPosition;
        // With touch off a drag shakes the tool away from home, and within 0.6 s it is back
        // exactly there; with touch and clickTool on, the next drag counts as one click.
        check.touchEnable = false;
        Drag(P(-2), P(0));
        Assert.NotEqual(home, rt.anchoredPosition);
        Engine.Run(0.6f);
        Assert.Equal(home, rt.anchoredPosition);
        check.touchEnable = true;
        check.clickTool = true;
        Drag(P(-2), P(0));
        Assert.Equal(1, clicks);
        Assert.Equal(home, rt.anchoredPosition);
        check.SetComplete();
        Assert.False(check.touchEnable);
        Assert.True(check.doneImage.gameObject.activeSelf);
        // This copy sits on a UITouchScale at (200, 0), world (2, 0); even after SetComplete a
        // press on it is expected to move it.
        touched.SetTouchEnable(true);
        touched.SetComplete();
        Engine.PointerDown(ScreenOf(P(2)));
        Engine.Run(0.1f);
        Assert.NotEqual(new Vector2(200, 0), ((RectTransform)touched.transform).anchoredPosition);
    }

    [Fact]
    public void TweezerShowsItemsAndPlateTakesThemBeforeHiding()
    {
        TweezerLogic tweezer = null;
        TweezerPlate plate = null;
        RectTransform item = null, pr = null;
        Load("S", () =>
        {
            RectTransform canvas = Canvas();
            tweezer = Go("Tweezer").AddComponent<TweezerLogic>();
            tweezer.tweezerItemImage = Ui<Image>("Item", canvas);
            plate = Ui<TweezerPlate>("Plate", canvas, 190, 0);
            pr = (RectTransform)plate.transform;
            item = Ui<RectTransform>("Bug", canvas, -300, 0);
        });
        Image image = tweezer.tweezerItemImage;
        // A 40 by 60 sprite sets the item image to that native size in full white; ClearItem
        // removes the sprite and makes it clear.
        tweezer.AddItem(Art(40, 60));
        Assert.Equal(new Vector2(40, 60), image.rectTransform.sizeDelta);
        Assert.Equal(Color.white, image.color);
        tweezer.ClearItem();
        Assert.True(image.sprite == null && image.color == Color.clear);
        bool hidden = false;
        // The plate starts at x = 190 and Show brings it to -180 within 0.55 s, checked to 3
        // decimal places.
        plate.Show();
        Engine.Run(0.55f);
        Assert.Equal(-180, pr.anchoredPosition.x, 3);
        // In the first 0.55 s the item is moved onto the plate's centre, but the callback runs
        // only after the plate has slid back to 190 in the next 0.55 s.
        plate.AddToPlateAndHide(item, () => hidden = true);
        Engine.Run(0.55f);
        Assert.Equal(plate.transform, item.parent);
        Assert.Equal(Vector2.zero, item.anchoredPosition);
        Assert.False(hidden);
        Engine.Run(0.55f);
        Assert.True(hidden);
        Assert.Equal(190, pr.anchoredPosition.x, 3);
    }

    static Transform Slot<T>(Transform parent) where T : Component
    {
        GameObject slot = Go("Slot", parent);
        slot.AddComponent<T>();
        for (int i = 0; i < 3; i++) Go("D" + i, slot.transform);
        return slot.transform;
    }

    [Fact]
    public void BottlesRenumberAndApplyTheirIndex()
    {
        MagicBottles bottles = null;
        Load("S", () =>
        {
            bottles = Go("Bottles").AddComponent<MagicBottles>();
            for (int i = 0; i < 3; i++)
            {
                MagicBottle bottle = Go("Bottle", bottles.transform).AddComponent<MagicBottle>();
                bottle.slots = new[] { Slot<DisplayGameObjects>(bottle.transform), Slot<Bone2D.Slot>(bottle.transform) };
            }
        });
        // Within 0.05 s of setting updateNames, the third bottle gets displayIndex 2 but the
        // one-based name MagicBottle3, and child 2 of each of its slots is shown.
        bottles.updateNames = true;
        Engine.Run(0.05f);
        MagicBottle third = bottles.transform.GetChild(2).GetComponent<MagicBottle>();
        Assert.Equal(2, third.displayIndex);
        Assert.Equal("MagicBottle3", third.name);
        foreach (Transform slot in third.slots) Assert.True(slot.GetChild(2).gameObject.activeSelf);
    }

    [Fact]
    public void PourJumpsThenStopsWithTheSound()
    {
        MagicBottleTool tool = null;
        Clip("Sounds/LV1/drink", 5);
        Load("S", () =>
        {
            tool = Go("Bottle").AddComponent<MagicBottleTool>();
            tool.pourParticle = Go("Pour", tool.transform).transform;
            tool.pourParticle.gameObject.AddComponent<ParticleSystem>().Play();
            tool.pourParticle.gameObject.SetActive(false);
        });
        // After 0.8 s the particle is at the target (2, 1) and a child named after the drink sound
        // sits under AudioManager; after another 0.8 s the particle has stopped and that child is
        // gone.
        tool.PourTo(P(2, 1));
        Engine.Run(0.8f);
        Assert.Equal(P(2, 1), tool.pourParticle.position);
        Assert.Equal("Sounds/LV1/drink", AudioManager.Instance.transform.GetChild(0).name);
        Engine.Run(0.8f);
        Assert.False(tool.pourParticle.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(0, AudioManager.Instance.transform.childCount);
    }

    static Sprite Art(float w, float h) { return Sprite.Create(new Texture2D((int)w, (int)h), new Rect(0, 0, w, h), Vector2.zero); }

    [Fact]
    public void BoomShowsChildrenOnceTargetIsActive()
    {
        ExperimentBoom boom = null;
        GameObject target = null, piece = null;
        Load("S", () =>
        {
            target = Go("Target");
            target.SetActive(false);
            boom = Go("Boom").AddComponent<ExperimentBoom>();
            boom.target = target;
            piece = Go("Piece", boom.transform);
            piece.SetActive(false);
        });
        // While the target is inactive the piece stays hidden; one step after it turns on the
        // piece shows, and hiding it again afterwards sticks, so the reveal happens once.
        Engine.Run(0.1f);
        Assert.False(piece.activeSelf);
        target.SetActive(true);
        Engine.Step(1 / 60f);
        Assert.True(piece.activeSelf);
        piece.SetActive(false);
        Engine.Run(0.1f);
        Assert.False(piece.activeSelf);
    }

    [Fact]
    public void ScaleFadesToScarAndArrowGoesWhenDisabled()
    {
        MermaidScaleTarget scale = null;
        SpriteRenderer skin = null, scar = null;
        Load("S", () =>
        {
            scale = Go("Scale").AddComponent<MermaidScaleTarget>();
            skin = scale.gameObject.AddComponent<SpriteRenderer>();
            scar = Go("Scar", scale.transform).AddComponent<SpriteRenderer>();
            scar.color = Color.clear;
            scar.gameObject.SetActive(false);
            scale.scarTarget = scar.transform;
            scale.arrow = Go("Arrow");
        });
        // The scar is expected partly visible at 0.5 s, and by 1.1 s the skin alpha is 0 and the
        // scar's is 1.
        scale.ShowScar(1);
        Assert.True(scar.gameObject.activeSelf);
        Engine.Run(0.5f);
        Assert.InRange(scar.color.a, 0.1f, 0.9f);
        Engine.Run(0.6f);
        Assert.Equal(0, skin.color.a);
        Assert.Equal(1, scar.color.a);
        scale.gameObject.SetActive(false);
        Engine.Step(1 / 60f);
        Assert.True(scale.arrow == null);
    }

    [Fact]
    public void ChangeNameCopiesIconsToToggles()
    {
        TestChangeName changer = null;
        Load("S", () =>
        {
            changer = Go("Changer").AddComponent<TestChangeName>();
            changer.targetIcons = Ui<RectTransform>("Icons", Canvas());
            for (int i = 0; i < 2; i++)
            {
                RectTransform item = Ui<RectTransform>("Item", changer.targetIcons);
                Ui<Image>("ToggleIcon", item);
                Ui<Image>("Icon", item).sprite = Art(30 + i, 20);
            }
        });
        // The ToggleIcon images were made before the Icon images, yet after one step the first
        // Image found under each item is expected to be Icon and the other to share its sprite at
        // native size, tinted gray.
        changer.startChange = true;
        Engine.Step(1 / 60f);
        for (int i = 0; i < 2; i++)
        {
            Image[] images = changer.targetIcons.GetChild(i).GetComponentsInChildren<Image>();
            Assert.Equal("Icon", images[0].name);
            Assert.Same(images[0].sprite, images[1].sprite);
            Assert.Equal(new Vector2(30 + i, 20), images[1].rectTransform.sizeDelta);
            Assert.Equal(Color.gray, images[1].color);
        }
    }
}
