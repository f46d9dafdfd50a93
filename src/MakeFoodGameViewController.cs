/*
 * Drives the cooking scene. After the intro story, tools are used one at a time, and each opens a
 * popup through the UI controller. Each popup reports back through a Done method that funnels into
 * SetToolDone. SetToolDone plays feedback, counts the completed tools and enables the next one, or
 * starts the finish story once five are complete. The finish part serves the character four
 * orders: ShowAllenOrder presents one, and OnFoodHoverMouth consumes it and shows the next or ends
 * the level.
 */
using System.Collections;
using System.Collections.Generic;
using Bone2D;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MakeFoodGameViewController : BaseView
{
    [Space]
    public AudioClip bgm;

    public Level4Story story;
    public Armature mainArmature;


    [Space]
    public Armature finishHospital;

    public Armature finishMia;
    public Armature finishAllan;

    [Space]
    public UIToolCompleteCheck[] tools;

    public bool debugTest = false;
    public SpriteRenderer orderPop;
    public Image[] foodTools;

    /// <summary>
    /// These are the order frame indices, served front first. _orderCount advances in step with
    /// them, so foodTools needs at least four entries.
    /// </summary>
    List<int> _orders = new List<int> { 0, 1, 2, 3 };
    int _orderCount = 0;

    void Start()
    {
    }

    public void ShowStory(System.Action callBack)
    {
        StartCoroutine(DelayCallBack(0.1f, () =>
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            // Subscribed on every call, so calling ShowStory twice would run the callback twice at
            // story end. In debug mode the story is skipped and both run at once.
            story.OnStoryEnd += () =>
            {
                callBack();
                ShowMia();
            };
            if (debugTest)
            {
                callBack();
                ShowMia();
            }
            else
                story.StartStory();
        }));
    }

    void ShowMia()
    {
        // Slides the main armature 7.68 units left of its current local position.
        mainArmature.transform.DOLocalMoveX(-7.68f, 0.7f).SetRelative();
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    public void OnTool1Hover(CollisionTriggerTool tool)
    {
        MakeFoodPageManager.Instance.uiController.ShowWashVegetablePopup(tool.transform);
    }

    public void OnWashVegetableDone()
    {
        SetToolDone(tools[0].gameObject);
    }

    /// <summary>
    /// 用刀子切菜
    /// </summary>
    /// <param name="tool"></param>
    public void OnTool2Hover(CollisionTriggerTool tool)
    {
        MakeFoodPageManager.Instance.uiController.ShowCutVegetablePopup(tool.transform);
    }

    public void OnCutVegetableDone()
    {
        SetToolDone(tools[1].gameObject);
    }

    /// <summary>
    /// 制作汤
    /// </summary>
    /// <param name="tool"></param>
    public void OnTool3Hover(CollisionTriggerTool tool)
    {
        MakeFoodPageManager.Instance.uiController.ShowMakeSoupPopup(tool.transform);
    }

    public void OnMakeSoupDone()
    {
        UIToolCompleteCheck makeSoupTool = tools[2];
        // Switches the soup tool to its second sprite frame before it is marked done.
        makeSoupTool.GetComponent<DisplaySpriteFrames>().displayIndex = 1;
        SetToolDone(makeSoupTool.gameObject);

        MakeFoodPageManager.Instance.quanpingsmallParticle.transform.position = makeSoupTool.transform.position;
        MakeFoodPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

    /// <summary>
    /// 倒汤
    /// </summary>
    /// <param name="tool"></param>
    public void OnTool4Hover(CollisionTriggerTool tool)
    {
        MakeFoodPageManager.Instance.uiController.ShowPourSoupPopup(tool.transform);
    }

    public void OnPourSoupDone(PourSoupPopupController controller)
    {
        SetToolDone(tools[3].gameObject);
    }

    /// <summary>
    /// 做披萨
    /// </summary>
    /// <param name="tool"></param>
    public void OnTool5Hover(CollisionTriggerTool tool)
    {
        MakeFoodPageManager.Instance.uiController.ShowJigsawPizzaPopup(tool.transform);
    }

    public void OnMakePizzaDone()
    {
        SetToolDone(tools[4].gameObject);
    }

    /// <summary>
    /// Timeline for a finished tool t: the sound and screen particle play now. At 1.5s a star
    /// spawns and, 0.5s later, flies to 0.2 units right of the tool. At 1.8s the tool receives
    /// OnComplete and the completed tools are counted.
    /// </summary>
    void SetToolDone(GameObject t)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");

        var triggerTool = t.GetComponent<CollisionTriggerTool>();
        if (triggerTool)
        {
            // Each call adds another handler. Drag is disabled once the drag's return tween
            // finishes.
            triggerTool.drager.OnTweenOverAction += (drag) =>
            {
                triggerTool.SetDragEnable(false);
            };
        }

        var image = t.GetComponent<Image>();
        if (image)
        {
            image.raycastTarget = true;
        }

        StartCoroutine(DelayCallBack(1.5f, () =>
        {
            AudioManager.Instance.PlaySoundEffect("UI/tool_done");

            var starPrefab = Resources.Load<Transform>("StarAnimImage");

            Transform StarAnimImage = Instantiate(starPrefab);

            StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0f, 0f), 0.5f).SetDelay(0.5f).OnComplete(() => { Destroy(StarAnimImage.gameObject); });
        }));

        MakeFoodPageManager.Instance.quanpingParticle.Play();

        StartCoroutine(DelayCallBack(1.8f, () =>
        {
            t.SendMessage("OnComplete");
            int count = 0;
            // Counted after t has received OnComplete. With two tools complete, tools[2] (the
            // third) is enabled, and a count of five starts the finish story.
            foreach (var item in tools)
            {
                if (item.Complete)
                    count++;
            }
            if (count == 5)
                StartCoroutine(StartFinishStory());
            else
            {
                UIToolCompleteCheck tool = tools[count];
                // next step
                tool.SetTouchEnable(true);
            }
        }));


    }

    void ShowMagicParticle()
    {
        var magic = Resources.Load<Transform>("MagicParticle");
        var MagicParticle = Instantiate(magic);
        MagicParticle.gameObject.SetActive(true);
    }

    public void OnGameDone()
    {
        MakeFoodPageManager.Instance.SetLevelComplete();
    }

    /// <summary>
    /// Fades the hospital armature to white over 0.5s and plays its animation 1. It is then
    /// replaced by the two finish characters. Three voice lines follow with alternating speakers,
    /// each waited for its returned duration plus one second.
    /// </summary>
    IEnumerator StartFinishStory()
    {
        yield return new WaitForSeconds(1f);
        mainArmature.gameObject.SetActive(false);
        MakeFoodPageManager.Instance.uiController.HideFirstBar();
        DOTween.To(() => { return finishHospital.color; },
            (c) => { finishHospital.color = c; },
            Color.white, 0.5f).OnComplete(() =>
            {
                finishHospital.PlayAnimationByIndex(1, () =>
                {
                    finishMia.gameObject.SetActive(true);
                    finishAllan.gameObject.SetActive(true);
                    Destroy(finishHospital.gameObject);
                });
            });

        yield return new WaitForSeconds(3.5f);

        finishMia.animator.CrossFade("1speak", 0.1f);
        finishAllan.animator.CrossFade("2_Standby", 0.1f);

        // AudioHelper plays Vo/60 and supplies its duration.
        float dur = AudioHelper.Instance.PlaySoundEffect("Vo/60");
        yield return new WaitForSeconds(dur + 1f);

        finishMia.animator.CrossFade("Standby", 0.1f);
        finishAllan.animator.CrossFade("3_speak", 0.1f);

        dur = AudioHelper.Instance.PlaySoundEffect("Vo/61");
        yield return new WaitForSeconds(dur + 1f);

        finishMia.animator.CrossFade("1speak", 0.1f);
        finishAllan.animator.CrossFade("2_Standby", 0.1f);

        dur = AudioHelper.Instance.PlaySoundEffect("Vo/62");
        yield return new WaitForSeconds(dur + 1f);

        finishMia.animator.CrossFade("Standby", 0.1f);

        StartCoroutine(ShowAllenOrder());
    }

    public void OnFoodHoverMouth(CollisionTriggerTool tool)
    {
        GameObject foodTool = tool.gameObject;
        orderPop.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack);
        tool.SetDragEnable(false);

        // Soup stays at full size and other food shrinks to half. The jump offset places the
        // drag's trigger point on the mouth collider. For example, a collider at (3,1) and a
        // trigger at (1,0) give a jump of (2,1), with z zeroed to keep depth.
        Vector3 scale = Vector3.one * 0.5f;
        if (tool.name == "SoupTool")
            scale = Vector3.one;
        Transform target = tool.currentCollider.transform;
        Vector3 posOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;

        posOffset.z = 0f;
        tool.transform.DOScale(scale, 0.5f);
        tool.transform.DOJump(posOffset, 0.5f, 1, 0.5f).SetRelative().OnComplete(() =>
        {
            // Soup plays animation 4 with a drink sound, and other food plays animation 3. When
            // the animation ends, the next order or the ending runs.
            int animIndex = 4;
            if (tool.name == "SoupTool")
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV1/drink");
            }
            else
            {
                animIndex = 3;
                AudioManager.Instance.PlaySoundEffect("Sounds/LV4/eat");
            }
            finishAllan.PlayAnimationByIndex(animIndex, () =>
            {
                if (foodTool != null)
                   Destroy(foodTool.gameObject);
                foodTool = null;
                Debug.Log("_orders.Count: " + _orders.Count);
                if (_orders.Count == 0)
                {
                    StartCoroutine(OnEatFinished());
                }
                else
                {
                    StartCoroutine(ShowAllenOrder());
                }
            });
            if (tool.name != "SoupTool")
            {
                Destroy(foodTool.gameObject);
                foodTool = null;
            }
            
        });
    }

    /// <summary>
    /// _orders must be non-empty here. The bubble scales in 0.5s after the cue, shows the front
    /// order's frame and makes the next food tool clickable.
    /// </summary>
    IEnumerator ShowAllenOrder()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/LV4/thought_bubble");
        finishAllan.PlayAnimationByIndex(1);
        yield return new WaitForSeconds(0.5f);

        orderPop.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
        DisplaySpriteFrames display = orderPop.GetComponentInChildren<DisplaySpriteFrames>();
        display.displayIndex = _orders[0];
        _orders.RemoveAt(0);
        foodTools[_orderCount++].raycastTarget = true;
    }

    /// <summary>
    /// Two voiced reactions and a laugh take 7 seconds in total before the level is marked
    /// complete.
    /// </summary>
    IEnumerator OnEatFinished()
    {
        yield return new WaitForSeconds(0.5f);
        finishMia.PlayAnimationByIndex(0);
        AudioManager.Instance.PlaySoundEffect("Vo/63");
        yield return new WaitForSeconds(3f);
        finishMia.PlayAnimationByIndex(1);
        finishAllan.PlayAnimationByIndex(2);
        AudioManager.Instance.PlaySoundEffect("Vo/64");
        yield return new WaitForSeconds(3f);
        AudioManager.Instance.PlaySoundEffect("Sounds/LV4/laugh2");
        finishAllan.PlayAnimationByIndex(1);
        yield return new WaitForSeconds(0.5f);
        OnGameDone();
    }

    IEnumerator DelayCallBack(float delay, System.Action callBack)
    {
        yield return new WaitForSeconds(delay);
        callBack?.Invoke();
    }
}
