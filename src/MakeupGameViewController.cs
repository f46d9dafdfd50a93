/*
 * Runs the makeup level's game view: an intro story plays, then the character armature slides in
 * and the player works through a row of tools. Hover callbacks from each tool either fade an
 * armature slot a little per call (face cleaning, hair removal), open a popup or selection bar
 * (makeup, shoes, umbrella) or play a drink animation. Popup and bar choices come back through the
 * Refresh, Change and Confirmed methods, which set slot display indices or sprites on the
 * armature. Each finished tool goes through SetToolDone, which plays effects, enables the next
 * entry of tools through the shared _currentToolIndex and ends the level once five tools report
 * Complete. Particles, the UI controller and level completion are all reached through
 * MakeupPageManager.Instance.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections;
using System.Collections.Generic;
using Bone2D;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class MakeupGameViewController : BaseView
{
    #region Setup
    [Space]
    public Armature mainArmature;
    [Space]
    public Transform container;



    [Space]
    public UIToolCompleteCheck[] tools;
    private int _currentToolIndex;


    public Level1Story story;
    public bool debugTest;

    [HideInInspector]
    public int hairIndex = -1;


    [Space]
    public GameObject combTool;


    public GameObject hairParent;

    public RenderTexturePainter shoesPainter;
    public Transform shoes;
    public Transform shoesContainer;
    public SpriteRenderer shoesPattern;


    public Slot umbrellaFront;
    public Slot umbrellaBack;
    #endregion


    public MakeupGameViewController()
    {

    }


    /// <summary>
    /// The callback and ShowMainArmature run when the story ends, or at once in debugTest mode.
    /// </summary>
    public void ShowStory(Action callBack)
    {
 
        AudioManager.Instance.PlayMusic("Sounds/LV1/raining");
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Each call adds one more handler, so calling ShowStory twice would run the callback and
        // the slide-in twice when the story ends.
        story.OnStoryEnd += () =>
        {
            callBack();
            ShowMainArmature();
        };
        // In debugTest StartStory is never called, so the callback and slide-in run at once and
        // the story is skipped.
        if (debugTest)
        {
            callBack();
            ShowMainArmature();
        }
        else
        {
            story.StartStory();
        }

    }

    void ShowMainArmature()
    {
        mainArmature.gameObject.SetActive(true);
        // SetRelative makes this a shift of -7.68 from the current x over 0.5 seconds, not a move
        // to that x, so a second call would shift the armature again.
        mainArmature.transform.DOLocalMoveX(-7.68f, 0.5f).SetRelative();
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }


    #region ZoomIn&Out
    /// <summary>
    /// Scale and move share duration and ease, so the zoom and the pan land together; the target is
    /// a fixed local position, not one derived from the body.
    /// </summary>
    public void ZoomInBodyScales()
    {
        container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);

        container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0f), 0.4f).SetEase(Ease.OutQuart);

    }
    /// <summary>
    /// The optional callback is tied to the move tween's completion, about 0.4 seconds after the
    /// call.
    /// </summary>
    public void ZoomInHead(Action callBack = null)
    {
        container.DOScale(1.8f, 0.4f).SetEase(Ease.OutQuart);

        container.DOLocalMove(new Vector3(-0.5f, -2.6f, 0f), 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
        {
            if (callBack != null)
            {
                callBack();
            }
        });

    }
    /// <summary>
    /// Restores the container to scale 1 at the local origin, undoing either zoom.
    /// </summary>
    public void ZoomOut(Action callBack = null)
    {
        container.DOScale(1f, 0.4f).SetEase(Ease.OutQuart);
        container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
        {
            if (callBack != null)
            {
                callBack();
            }
        });
    }
    #endregion


    private void ShowMagicParticle()
    {
        // The prefab is loaded from Resources on every call, and each call leaves a new instance
        // in the scene.
        var prefab = Resources.Load<Transform>("MagicParticle");
        var particle = UnityEngine.Object.Instantiate(prefab);
        particle.gameObject.SetActive(true);

    }
   
    

    public void OnToolTouchBegin(CollisionTriggerTool tool)
    {

    }

    public void OnToolTouchEnd(CollisionTriggerTool tool)
    {

    }


    #region ClearFace
    /// <summary>
    /// Called repeatedly while the tool stays over a face slot. Each call lowers alpha by 0.03, so
    /// a slot at alpha 1 is still at about 0.01 after 33 calls and is clamped to 0 on the 34th.
    /// </summary>
    public void OnTool1Hover(CollisionTriggerTool tool)
    {
        Slot slot = tool.currentCollider.GetComponent<Slot>();
        Color color = slot.color;
        color.a -= 0.03f;
        if (color.a <= 0)
        {
            color.a = 0;
            // The callback does not run here; it is handed to the tool together with false. Once
            // it runs, the tool is sent back, and on arrival it is hidden and the comb is shown in
            // its place.
            tool.RemoveCurrentCollider(() =>
            {
                tool.drager.BackPosition();
                // The handler removes itself, so a later return of this drag does not run it again.
                Action<UGUIDrag> onBack = null;
                onBack = (UGUIDrag obj) =>
                {
                    tool.drager.OnTweenOverAction -= onBack;
                    tool.StopSounds();
                    tool.gameObject.SetActive(false);
                    combTool.gameObject.SetActive(true);


                    // GetChild(1) expects the armature's second child to hold an "Mhair" object.
                    // The hint arrow points just above it, 0.2 units up.
                    Vector3 pos = mainArmature.transform.GetChild(1).Find("Mhair").transform.position + new Vector3(0, 0.2f, 0);
                    MakeupPageManager.Instance.uiController.ShowHandTip(combTool.transform.position, pos, 1.5f);


                    // The hand tip stays up for 4 seconds unless something else hides it first.
                    StartCoroutine(DelayCallBack(4, () =>
                    {

                        MakeupPageManager.Instance.uiController.HideHandTip();
                    }));

                    AudioManager.Instance.PlaySoundEffect("Vo/17");
                   
                };
                tool.drager.OnTweenOverAction += onBack;
            }, false);
            // Progress is the fraction (total minus target) over total, so 5 total with a target
            // of 2 gives 0.6. The cast keeps it from becoming integer division.
            var p = (float)(tool.totalColliderCount - tool.targetColliderCount) / (float)tool.totalColliderCount;
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name, p);
            
            MakeupPageManager.Instance.quanpingsmallParticle.transform.position = slot.transform.position;
            MakeupPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }
        // The alpha is written back on every call, including the clamped zero.
        slot.color = color;
    }




    /// <summary>
    /// The fade is much slower than face cleaning: 0.005 per call, about 200 calls from alpha 1.
    /// Progress is sent as 1 minus alpha, so alpha 0.75 reports 0.25.
    /// </summary>
    public void OnHoverHair(CollisionTriggerTool tool)
    {
        Slot slot = tool.currentCollider.GetComponent<Slot>();
        Color color = slot.color;
        float speed = 0.005f;
        color.a -= speed;
        float v = 1 - color.a;
        Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name, v);
        if (color.a <= 0)
        {
            color.a = 0;
            tool.RemoveCurrentCollider(() =>
            {
                tool.drager.BackPosition();
                // When the tool has returned, the second bar opens with the hair choices, which
                // later come back through ChangeHair.
                tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                {
                    MakeupPageManager.Instance.uiController.ShowSecondBar(MakeupPageManager.Instance.uiController.hairIcons);
                    tool.StopSounds();
                };

            }, false);

            MakeupPageManager.Instance.quanpingsmallParticle.transform.position = slot.transform.position;
            MakeupPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }
        slot.color = color;

    }

    #endregion



    #region ChangeHair

    public void ChangeHair(GameObject go)
    {
        // The "Mhiar2" slot is hidden with index -1, and hairParent's slot is switched to display
        // 1, where the chosen hairstyle is shown.
        mainArmature.transform.GetChild(1).Find("Mhiar2").GetComponent<Slot>().displayIndex = -1;
        hairParent.GetComponent<Slot>().displayIndex = 1;

        // The sibling position of the picked button becomes the frame index. Each child under
        // hairParent's second child needs a DisplaySpriteFrames component, since it is used
        // without a null check.
        int idx = DisplayGameObjects.GetIndexInParent(go);
        // hairIndex keeps the last choice; the Inspector hides it and it starts at -1 when nothing
        // has been picked.
        hairIndex = idx;
        foreach (Transform t in hairParent.transform.GetChild(1))
        {
            var dsf = t.GetComponent<DisplaySpriteFrames>();
            dsf.displayIndex = idx;
        }

        MakeupPageManager.Instance.quanpingsmallParticle.transform.position = hairParent.transform.position;
        MakeupPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }
    public void OnHairConfirmed()
    {
        MakeupPageManager.Instance.quanpingsmallParticle.transform.position = hairParent.transform.position;
        MakeupPageManager.Instance.quanpingsmallParticle.Play();

        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        // tools[0] was hidden when face cleaning finished and the comb took its place. It is shown
        // again here so SetToolDone can mark it and place the star on it.
        combTool.gameObject.SetActive(false);
        tools[0].gameObject.SetActive(true);

        SetToolDone(tools[0].gameObject);
        AudioManager.Instance.PlaySoundEffect("Vo/18");
    }

    #endregion


    #region Make Up


    public void OnTool2Hover(CollisionTriggerTool tool)
    {
        // Only opens the popup; the result arrives in RefreshMakeup.
        MakeupPageManager.Instance.uiController.ShowMakeupPopup(tool.transform);
    }


    public void RefreshMakeup(MakeupPopupController controller)
    {
        var slots = mainArmature.transform.Find("slots");
        var eyeshadow = slots.Find("eye shadow_2").GetComponent<Slot>();
        var eyelash = slots.Find("eyelash_2").GetComponent<Slot>();
        var eyebrow = slots.Find("Mbrow4_2").GetComponent<Slot>();

        // The popup indices are shifted before use. Eyeshadow and eyelash index 0 becomes display
        // -1, which hides the slot as -1 does elsewhere here. Eyebrow 0 becomes display 1.
        eyeshadow.displayIndex = controller.eyeshadowIndex - 1;
        eyelash.displayIndex = controller.eyelashIndex - 1;
        eyebrow.displayIndex = 1 + controller.eyebrowIndex;


        var mouse = slots.Find("Mmouse5").GetComponent<Slot>();

        var lipStickSlot = slots.Find("make up").GetComponent<Slot>();

        // Lipstick is applied only after cleaning is done. The "make up" slot is hidden, the mouth
        // switches to display 2, and the chosen sprite goes onto the mouth's third child.
        if (controller.isCleanDone)
        {
            lipStickSlot.displayIndex = -1;
            mouse.displayIndex = 2;
            mouse.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = controller.lipStick.sprite;

            // Each call that reaches this branch runs SetToolDone, which advances
            // _currentToolIndex.
            SetToolDone(tools[1].gameObject);



        }
        else
        {
            mouse.displayIndex = 0;
        }

    }
    #endregion


    #region Shoes
    public void OnTool3Hover(CollisionTriggerTool tool)
    {
        BlockLayer.Show("BlockLayer2");
        tool.enabled = false;

        tool.SetDragEnable(false);

        // The offset moves the tool so its trigger point lands on the collider's first child. z is
        // zeroed so the move stays in the 2D plane.
        Vector3 offset = tool.currentCollider.transform.GetChild(0).position - tool.drager.triggerPos.transform.position;
        offset.z = 0;
        // Input stays blocked and dragging off during the 0.3 second move. The popup opens only
        // after the tool arrives, and then the tool goes back.
        tool.transform.DOMove(offset, 0.3f).SetRelative().OnComplete(() =>
        {
            MakeupPageManager.Instance.uiController.ShowShoesPopup(tool.transform);
            BlockLayer.Remove();
            tool.drager.BackPosition();
        });

    }

    public void RefreshShoes(ShoesPopupController controller)
    {
        shoes.gameObject.SetActive(true);

        // The painter is set up once, on the first refresh; later calls reuse it.
        if (!shoesPainter.isInited)
        {
            shoesPainter.Init();
        }

        shoesPainter.canvasMat.mainTexture = controller.shoesPaint.canvasMat.mainTexture;
        shoesPattern.sprite = controller.pattern.sprite;



        // The children are gathered first because DestroyImmediate detaches them at once, which
        // would shift the indices of a loop that destroys while counting childCount.
        List<GameObject> deleteObjs = new List<GameObject>();
        for (int i = 0; i < shoesContainer.childCount; i++)
        {

            deleteObjs.Add(shoesContainer.GetChild(i).gameObject);
        }
        for (int i = 0; i < deleteObjs.Count; i++)
        {
            DestroyImmediate(deleteObjs[i]);
        }

        Transform  stickerContainer = controller.stickerContainer;


        // This changes the popup's own sticker renderers before they are copied. It resets sorting
        // and removes their Collider2D and SpriteDrag, so the copy on the shoes cannot be dragged
        // or hit.
        var components = stickerContainer.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < components.Length; i++)
        {
            var c = components[i];
            c.sortingLayerName = "Default";
            c.sortingOrder = 0;
            DestroyImmediate(c.GetComponent<Collider2D>());
            DestroyImmediate(c.GetComponent<SpriteDrag>());

        }
        // The clone is parented under shoesContainer, then reset to unit scale and zero local
        // position so it sits where the container places it.
        Transform sc = Instantiate(stickerContainer);
        sc.parent = shoesContainer;
        sc.localScale = Vector3.one;
        sc.localPosition = Vector3.zero;



        SetToolDone(tools[2].gameObject);
        MakeupPageManager.Instance.quanpingsmallParticle.transform.position = shoesContainer.position;
        MakeupPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }
    #endregion



    #region ApplyDrink


    public void OnTool4Hover(CollisionTriggerTool tool)
    {
        BlockLayer.Show("BlockLayer2");
        tool.enabled = false;

        tool.SetDragEnable(false);

        // The offset brings the tool's trigger point onto the collider's position. z is cleared as
        // in the shoes tool.
        Vector3 offset1 = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
        offset1.z = 0;

        tool.transform.DOMove(offset1, 0.5f).SetRelative().OnComplete(() =>
        {
            var armature = tool.GetComponentInChildren<Armature>();

            if (armature)
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV1/drink");

                // Animation index 1 is the drink. Only after it ends is the tool re-enabled and
                // sent back, and the block layer is lifted once it has returned.
                armature.PlayAnimationByIndex(1, () =>
                {
                    AudioManager.Instance.PlaySoundEffect("Vo/26");
                    tool.enabled = true;

                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                    {
                        BlockLayer.Remove(0);
                        SetToolDone(tool.gameObject);
                    };
                });
            }


        });



    }


    #endregion



    public void OnTool5Hover(CollisionTriggerTool tool)
    {
        BlockLayer.Show("BlockLayer2");
        tool.enabled = false;

        tool.SetDragEnable(false);

        Vector3 offset1 = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
        offset1.z = 0;


        // Three tweens run at once. The 0.3 second move finishes first and opens the umbrella bar,
        // the 0.5 second spin continues, and the 0.7 second shrink ends last.
        tool.transform.DORotate(new Vector3(0, 0, 360f), 0.5f).SetRelative();
        tool.transform.DOScale(Vector3.zero, 0.7f).SetEase(Ease.InBack).OnComplete(() =>
        {
            // backDuring is set to 0 for this one return so the shrunken tool jumps straight back,
            // then restored to 0.5 for later returns.
            tool.drager.backDuring = 0;
            tool.drager.BackPosition();
            tool.drager.backDuring = 0.5f;
        });

        tool.transform.DOMove(offset1, 0.3f).SetRelative().SetEase(Ease.OutBack).OnComplete(() =>
        {
            MakeupPageManager.Instance.uiController.ShowSecondBar(MakeupPageManager.Instance.uiController.umbrellaIcons);
            BlockLayer.Remove();
        });


    }


    public void OnUmbrellaConfirmed()
    {
        MakeupPageManager.Instance.quanpingsmallParticle.transform.position = umbrellaFront.transform.position;
        MakeupPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        // Umbrella is marked done on tools[4]; the other tools use indices 0, 1 and 2 or are
        // passed in directly.
        SetToolDone(tools[4].gameObject);

    }
    /// <summary>
    /// Loaded from Resources on first use by ChangeUmbrella and reused afterwards.
    /// </summary>
    private Transform flyPrefab;

    public void ChangeUmbrella(GameObject go)
    {
        int idx = DisplayGameObjects.GetIndexInParent(go);
        // The picked button needs an "Icon" child with an Image; its sprite is what flies to the
        // umbrella.
        var sprite = go.transform.Find("Icon").GetComponent<Image>().sprite;

        if (flyPrefab == null)
        {
            flyPrefab = Resources.Load<Transform>("FlyItem");
        }

        var fly = Instantiate(flyPrefab);
        fly.position = go.transform.position;
        fly.GetComponent<SpriteRenderer>().sprite = sprite;
        fly.DOScale(Vector3.one * 2, 0.5f);
        // The flying copy grows to double size over the same 0.5 seconds. On arrival it is
        // destroyed, and both umbrella slots take the same index so front and back match.
        fly.DOMove(umbrellaFront.transform.position, 0.5f).OnComplete(() =>
        {
            Destroy(fly.gameObject);
            umbrellaFront.displayIndex = idx;
            umbrellaBack.displayIndex = idx;
        });
    }


    /// <summary>
    /// Finishing a tool runs on a timeline. The sound and particles start at once, the star appears
    /// at 1.5 seconds, and at 1.8 seconds the tool is completed and the next one is enabled.
    /// </summary>
    private void SetToolDone(GameObject t)
    {

        AudioManager.Instance.PlaySoundEffect("UI/shiny");

        CollisionTriggerTool triggerTool = t.GetComponent<CollisionTriggerTool>();
        if (triggerTool)
        {
            // The drag is disabled only when the tool's next return tween ends, so a tool still
            // flying back is not stopped mid-move.
            triggerTool.drager.OnTweenOverAction += (UGUIDrag obj) =>
            {
                triggerTool.SetDragEnable(false);
            };
        }

        Image image = t.GetComponent<Image>();
        if (image)
        {
            image.raycastTarget = true;
        }

        StartCoroutine(DelayCallBack(1.5f, () =>
        {
            AudioManager.Instance.PlaySoundEffect("UI/tool_done");
            var prefab = Resources.Load<Transform>("StarAnimImage");
            var StarAnimImage = Instantiate(prefab);
            // The star waits 0.5 seconds, then moves over 0.5 seconds to 0.2 units right of the
            // tool, and is destroyed on arrival.
            StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0, 0), 0.5f).SetDelay(0.5f).OnComplete(() =>
            {
                Destroy(StarAnimImage.gameObject);
            });

        }));

        MakeupPageManager.Instance.quanpingParticle.Play();
        StartCoroutine(DelayCallBack(1.8f, () =>
        {
            // OnComplete is sent before the count, so a receiver on the tool can update its
            // Complete state in time to be counted.
            t.SendMessage("OnComplete");

            // The index moves forward once per call, not per distinct tool. After the third call
            // it is 3 and tools[3] is enabled. It must stay below tools.Length until five tools
            // report Complete.
            ++_currentToolIndex;

            int count = 0;
            foreach (var toolCompleteCheck in tools)
            {
                if (toolCompleteCheck.Complete)
                {
                    ++count;
                }
            }

            //check game done

            if (count == 5)
            {
                // Completion goes through MakeupPageManager, which handles unlocking and leaving
                // the page.
                OnGameDone();
            }
            else
            {
                var nextTool = tools[_currentToolIndex];

                nextTool.SetTouchEnable(true);
            }
        }));


    }

    public void OnGameDone()
    {
        MakeupPageManager.Instance.SetLevelComplete();
    }

    IEnumerator DelayCallBack(float delay, Action callBack)
    {
        // Waits in scaled game time; a null callback is skipped.
        yield return new WaitForSeconds(delay);
        if (callBack != null)
        {
            callBack();
        }
    }
}
