/*
 * Runs the cinema level. The level starts with an intro story. After it, five tools in `tools` are
 * worked through one at a time, each ending in `SetToolDone`. `SetToolDone` counts completed tools
 * and unlocks `tools[doneCount]`, or after five starts the finish story and marks the level
 * complete. Popcorn, cola, candy and glasses popups call back into this view (`RefreshPopcorn`,
 * `OnColaMakeDone`, `ShowCandyToMia`, `RefreshGlasses`). The trumpet tool and the drinking are
 * handled here directly. `_popCornIndex` carries the chosen popcorn from `ChangePopcorn` to the
 * display, and `_drinkCount` tracks both cola cups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Bone2D;
using DG.Tweening;

public class CinemaGameViewController : BaseView
{
    [Space]
    public AudioClip bgm;
    public Level5Story story;
    public Level5FinishStory finishStory;
    public Armature mainArmature;
    public GameObject gameArmatures;
    public Armature finishArmature;
    public GameObject finishBgs;

    [Space()]
    public UIToolCompleteCheck[] tools;

    public bool debugTest;

    public ParticleSystem levelDone;

    /// <summary>
    /// Index of the chosen popcorn among its siblings, set by `ChangePopcorn` and written into the
    /// popcup slot display.
    /// </summary>
    int _popCornIndex;
    public RectTransform toolAllanCola;
    public RectTransform toolMiaCola;

    public Transform allanMouth;
    public Transform miaMouth;

    /// <summary>
    /// Finished drinks across both cups. At 1 Mia's cup gets its hint, and at 2 the cola tool
    /// completes.
    /// </summary>
    int _drinkCount;

    private void Start()
    {
    }

    public void ShowStory(System.Action callBack)
    {
        StartCoroutine(DelayCallBack(0.1f, () =>
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f);
            // This handler is added on every call. With debugTest the callback and the game's
            // start run at once, and they run again if the story ends later.
            story.OnStoryEnd += () =>
            {
                callBack();
                OnStoryEnd();
            };
            if (debugTest)
            {
                callBack();
                OnStoryEnd();
            }
            else
            {
                story.StartStory();
            }
        }));
    }

    private void OnStoryEnd()
    {
        // Reveals the game armatures and fades `mainArmature`'s colour to white over 0.5 s.
        gameArmatures.SetActive(true);
        DOTween.To(() => mainArmature.color, (c) => mainArmature.color = c, Color.white, 0.5f);
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    public void OnTool1HoverTarget(CollisionTriggerTool tool)
    {
    }

    public void OnClickPopcorn(CollisionTriggerTool tool)
    {
        CinemaPageManager.Instance.uiController.ShowSecondBar(CinemaPageManager.Instance.uiController.popcornIcons);
        tool.GetComponent<UIToolCompleteCheck>().touchEnable = false;
        AudioManager.Instance.PlaySoundEffect("Vo/74");
    }

    public void ChangePopcorn(GameObject go)
    {
        _popCornIndex = DisplayGameObjects.GetIndexInParent(go);
    }

    public void RefreshPopcorn()
    {
        StartCoroutine(refreshPopcornDisplay());
    }

    private IEnumerator refreshPopcornDisplay()
    {
        // The popcup slot's display is looked up by path `slots/popcup_1` under the main armature.
        var display = mainArmature.transform.Find("slots").Find("popcup_1").GetComponent<DisplayGameObjects>();
        AudioManager.Instance.PlayMusic("Sounds/LV4/eat", 1f, true);
        // Animation 3 plays with the eat sound looping. Its end callback hides the popcorn
        // (display -1), returns to animation 2 (also the idle used after drinking), stops the
        // sound and completes `tools[0]`.
        mainArmature.PlayAnimationByIndex(3, () =>
        {
            display.displayIndex = -1;
            mainArmature.PlayAnimationByIndex(2);
            AudioManager.Instance.StopMusicByPath("Sounds/LV4/eat");
            SetToolDone(tools[0].gameObject);
        });
        yield return new WaitForEndOfFrame();
        // The chosen popcorn is shown only after the end of the frame in which animation 3 was
        // started.
        display.displayIndex = _popCornIndex;
    }

    public void OnTool2HoverTarget(CollisionTriggerTool tool)
    {
    }

    public void OnClickCola(CollisionTriggerTool tool)
    {
        CinemaPageManager.Instance.uiController.ShowColaPopup(tool.transform);
        AudioManager.Instance.PlaySoundEffect("Vo/73");
    }

    public void OnColaMakeDone(MakeColaPopupController controller)
    {
        tools[1].touchEnable = false;
        CinemaPageManager.Instance.uiController.HideFirstBar();
        // The scene spots are saved before both cups are moved onto the popup's cup, so they can
        // jump back to them.
        Vector3 toolAllanColaPos = toolAllanCola.position;
        Vector3 toolMiaColaPos = toolMiaCola.position;

        toolAllanCola.gameObject.SetActive(true);
        toolAllanCola.transform.localScale = Vector3.one * 3f;
        toolAllanCola.position = controller.toolColaCup.position;

        toolMiaCola.gameObject.SetActive(true);
        toolMiaCola.transform.localScale = Vector3.one * 3f;
        toolMiaCola.position = controller.toolColaCup.position;

        toolAllanCola.DOScale(Vector3.one, 0.75f);
        // Allan's cup waits 1 s, jumps home over 0.75 s, then shows a hand hint from the cup to
        // Allan's mouth for 3 s. Mia's cup lands the same way but gets its hint only after the
        // first drink, in `OnDrinkDone`.
        toolAllanCola.transform.DOJump(toolAllanColaPos, 3f, 1, 0.75f).SetDelay(1f).OnComplete(() =>
        {
            CinemaPageManager.Instance.uiController.ShowHandTip(toolAllanColaPos, allanMouth.position, 1.5f);
            StartCoroutine(DelayCallBack(3f, () =>
            {
                CinemaPageManager.Instance.uiController.HideHandTip();
            }));
        });
        toolMiaCola.DOScale(Vector3.one, 0.75f);
        toolMiaCola.transform.DOJump(toolMiaColaPos, 3f, 1, 0.75f).SetDelay(1f);
    }

    public void OnColaHoverMouth(CollisionTriggerTool tool)
    {
        CinemaPageManager.Instance.uiController.HideHandTip();
        int drinkAnimIndex = 1;
        // Only the name `ToolColaAllen` picks animation 0, and any other cup plays animation 1.
        if (tool.name == "ToolColaAllen")
        {
            drinkAnimIndex = 0;
        }

        tool.SetDragEnable(false);
        Vector3 pos = tool.currentCollider.transform.position;
        tool.transform.DOJump(pos, 1f, 1, 0.5f).OnComplete(() =>
        {
            // The mouth collider's `SpriteRenderer` is shown white while drinking and set to clear
            // again after the 2 s pause.
            var spriteRender = tool.currentCollider.GetComponent<SpriteRenderer>();
            tool.gameObject.SetActive(false);
            spriteRender.color = Color.white;

            AudioManager.Instance.PlaySoundEffect("Sounds/LV5/drink", 1f);
            mainArmature.PlayAnimationByIndex(drinkAnimIndex, () =>
            {
                StartCoroutine(DelayCallBack(2f, () =>
                {
                    spriteRender.color = Color.clear;
                    tool.gameObject.SetActive(true);
                    tool.drager.BackPosition();
                    mainArmature.PlayAnimationByIndex(2);

                    // Example: first cup done gives `_drinkCount` 1, so `OnDrinkDone` enables
                    // Mia's cup and shows its hint. Second cup done gives 2, so the first bar
                    // returns and `tools[1]` completes.
                    if (++_drinkCount == 2)
                    {
                        CinemaPageManager.Instance.uiController.ShowFirstBar();
                        SetToolDone(tools[1].gameObject);
                    }

                    OnDrinkDone();
                }));
            });
        });
    }

    private void OnDrinkDone()
    {
        if (_drinkCount == 1)
        {
            toolMiaCola.GetComponent<Image>().raycastTarget = true;
            CinemaPageManager.Instance.uiController.ShowHandTip(toolMiaCola.transform.position, miaMouth.position, 1.5f);
            StartCoroutine(DelayCallBack(3f, () =>
            {
                CinemaPageManager.Instance.uiController.HideHandTip();
            }));
        }
    }

    public void OnTool3HoverTarget(CollisionTriggerTool tool)
    {
        CinemaPageManager.Instance.uiController.ShowCandyPopup(tool.transform);
    }

    public void ShowCandyToMia(ChooseCandyPopupController controller)
    {
        BlockLayer.Show("BlockLayer2");
        var candyBox = controller.candyBox;
        // The box leaves the popup for `Canvas/CandyBoxParent`. It grows 30× and moves to that
        // parent's origin over 1 s, then fades to clear. The block layer holds input until the
        // fade ends and `tools[2]` completes.
        candyBox.transform.parent = GameObject.Find("Canvas/CandyBoxParent").transform;
        candyBox.transform.DOScale(Vector3.one * 30, 1f);
        candyBox.transform.DOLocalMove(Vector3.zero, 1f).OnComplete(() =>
        {
            DOTween.To(() => candyBox.color, (c) => candyBox.color = c, Color.clear, 0.5f).OnComplete(() =>
            {
                BlockLayer.Remove(0f);
                SetToolDone(tools[2].gameObject);
            });
        });
    }

    public void OnTool4HoverTarget(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        BlockLayer.Show("BlockLayer2");
        // The target is the armature on the collider's parent.
        var targetArmature = tool.currentCollider.transform.parent.GetComponent<Armature>();

        var pos = tool.currentCollider.transform.position;
        // The horn stops offset from the target's collider rather than on it.
        pos += new Vector3(1f, -0.1f, 0f);

        tool.transform.DOMove(pos, 0.5f).OnComplete(() =>
        {
            var horn = tool.GetComponentInChildren<Armature>();

            AudioManager.Instance.PlayMusic("Sounds/LV5/trumpet", 1f, true);
            horn.PlayAnimationByIndex(0, () =>
            {
            });

            int outMouseIndex = 1;
            var targetName = targetArmature.name;
            // A target named `student` plays animation 2, and any other target plays 1.
            if (targetName == "student")
            {
                outMouseIndex = 2;
            }
            // The horn runs on its own 3 s timer, while the block layer is lifted and the tool
            // completed only when the target's animation ends.
            StartCoroutine(DelayCallBack(3f, () =>
            {
                horn.PlayAnimationByIndex(1);
                tool.SetDragEnable(true);
                tool.drager.BackPosition();
                AudioManager.Instance.StopMusicByPath("Sounds/LV5/trumpet");
            })
            );

            targetArmature.PlayAnimationByIndex(outMouseIndex, () =>
            {
                BlockLayer.Remove(0f);
                tool.RemoveCurrentCollider(() =>
                {
                    SetToolDone(tool.gameObject);
                }, true);
            });
        });
    }

    public void OnTool5HoverTarget(CollisionTriggerTool tool)
    {
    }

    public void OnClickGlasses(CollisionTriggerTool tool)
    {
        var popup = CinemaPageManager.Instance.uiController.ShowGlassesPopup(tool.transform);
        // `RefreshGlasses` runs when the glasses popup reports it is finished.
        popup.OnFinished += RefreshGlasses;
        AudioManager.Instance.PlaySoundEffect("Vo/77", 1f, 1f);

    }

    public void RefreshGlasses()
    {
        tools[4].touchEnable = false;
        var slotTF = mainArmature.transform.Find("slots");
        // Both glasses slots switch to display 0.
        slotTF.Find("A3dglass").GetComponent<Slot>().displayIndex = 0;
        slotTF.Find("M3dglass").GetComponent<Slot>().displayIndex = 0;
        CinemaPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        BlockLayer.Show("BlockLayer2");
        StartCoroutine(DelayCallBack(1f, () =>
        {
            BlockLayer.Remove(0f);
            SetToolDone(tools[4].gameObject);
        }));
    }

    /// <summary>
    /// Timing: a sound and particles play at once, a star flies to the tool at 1.5 s, and at 1.8 s
    /// the tool gets `OnComplete` and the next tool is unlocked. A drag-end handler is added on
    /// each call and turns dragging off after the drag tween next finishes.
    /// </summary>
    private void SetToolDone(GameObject t)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        var triggerTool = t.GetComponent<CollisionTriggerTool>();
        if (triggerTool)
        {
            triggerTool.drager.OnTweenOverAction += (obj) =>
            {
                triggerTool.SetDragEnable(false);
            };
        }
        var check = t.GetComponent<Image>();
        if (check)
        {
            check.raycastTarget = true;
        }

        StartCoroutine(DelayCallBack(1.5f, () =>
        {
            AudioManager.Instance.PlaySoundEffect("UI/tool_done");
            var StarAnimImageTemp = Resources.Load<Transform>("StarAnimImage");
            Transform StarAnimImage = Instantiate<Transform>(StarAnimImageTemp);
            StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0f, 0f), 0.5f).SetDelay(0.5f).OnComplete(() =>
            {
                Destroy(StarAnimImage.gameObject);
            });
        }));
        CinemaPageManager.Instance.quanpingParticle.Play();

        StartCoroutine(DelayCallBack(1.8f, () =>
        {
            t.SendMessage("OnComplete");

            // Example: with three tools reporting `Complete`, `doneCount` is 3 and `tools[3]`
            // becomes touchable. At 5 the finish dialog starts instead.
            int doneCount = 0;
            foreach (var c in tools)
            {
                if (c.Complete)
                {
                    doneCount++;
                }
            }
            if (doneCount == 5)
            {
                StartCoroutine(ShowFinishDialog());
            }
            else
            {
                UIToolCompleteCheck c = tools[doneCount];
                c.SetTouchEnable(true);
            }
        }));
    }

    private void ShowMagicParticle()
    {
        // Loads the `MagicParticle` prefab from `Resources`, instantiates it and activates it.
        Transform MagicParticleTemp = Resources.Load<Transform>("MagicParticle");
        Transform MagicParticle = Instantiate<Transform>(MagicParticleTemp);
        MagicParticle.gameObject.SetActive(true);
    }

    private IEnumerator ShowFinishDialog()
    {
        // Waits 1.3 s, hides the bar, waits 0.7 s more, then removes the cola cups and swaps game
        // armatures for the finish scene.
        yield return new WaitForSeconds(1.3f);

        CinemaPageManager.Instance.uiController.HideFirstBar();
        yield return new WaitForSeconds(0.7f);
        Destroy(toolAllanCola.gameObject);
        Destroy(toolMiaCola.gameObject);
        gameArmatures.gameObject.SetActive(false);
        finishBgs.gameObject.SetActive(true);
        finishArmature.gameObject.SetActive(true);
        finishStory.enabled = true;
        finishStory.StartStory();
        // The end handler is attached after `StartStory` is called.
        finishStory.OnStoryEnd += () =>
        {
            OnGameDone();
        };
    }

    public void OnGameDone()
    {
        CinemaPageManager.Instance.SetLevelComplete();
    }

    /// <summary>
    /// Waits `delay` seconds, then calls `callBack` if it is not null. It runs as a coroutine on
    /// this view.
    /// </summary>
    private IEnumerator DelayCallBack(float delay, System.Action callBack)
    {
        yield return new WaitForSeconds(delay);
        if (callBack != null)
        {
            callBack();
        }
    }
}
