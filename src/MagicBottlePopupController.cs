/*
 * Runs a bottle-pouring popup around a bowl. When a tool bottle reaches OnBottleHover, further
 * pours are locked out. The bottle's display index is written into the next target slot, and the
 * shared water material is tweened to that bottle's colour. The bottle is then moved to the pour
 * point, and the Pour coroutine runs. Pour waits out the bottle's open animation, starts the next
 * bowl clip and a pour particle, and sends the bottle back. The bowl clip's end clears the lock,
 * and after the third bowl clip the spoon slides in. A hand tip shows the first remaining tool,
 * and Update shows it again after eight idle seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Bone2D;

public class MagicBottlePopupController : BasePopUp
{
    /// <summary>
    /// Target slots are filled strictly in child order by ShowTargetBottle, and their count decides
    /// when tool bottles stop taking raycasts.
    /// </summary>
    [Space]
    public RectTransform targetBottlesParent;
    public RectTransform toolBottlesParent;
    public RectTransform handTip;

    [Space]
    public Armature bowlArmature;
    public RectTransform toolSpoon;
    public Transform bowlCenter;

    public RectTransform pourPosition;

    [Space]
    public Material waterMat;
    /// <summary>
    /// Indexed by the MagicBottle displayIndex of the poured bottle, so it needs an entry for every
    /// index a bottle can carry.
    /// </summary>
    public Color[] waterColors;

    [Space]
    public GameObject stirMagicEffect;
    public ParticleSystem spoonPourParticle;


    /// <summary>
    /// Set when a bottle is taken to pour and cleared only when the bowl animation ends, so hovers
    /// in between are ignored.
    /// </summary>
    bool _isPouring;
    /// <summary>
    /// Index into bowlArmature.anims of the next bowl clip; Pour advances it once per pour, and
    /// OnBowlAnimationDone checks it for 3.
    /// </summary>
    int _bowlAnimationIndex;

    /// <summary>
    /// Tool bottles still available to pour; the hand tip starts at element 0, and hovered bottles
    /// are removed from it.
    /// </summary>
    private List<RectTransform> _allTools;

    private void Awake()
    {
    }

    protected override IEnumerator Start()
    {
        checkViewLoaded = MakeupPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnUnlockContents()
    {
        
    }

    protected override void OnStart()
    {
        base.OnStart();

        InitAllTarget();

        // Selects the current bowl clip but freezes the animator at speed 0, so the bowl holds
        // still until BowlAnimation sets speed back to 1.
        bowlArmature.animIndex = _bowlAnimationIndex;
        bowlArmature.animator.speed = 0;
    }


    void InitAllTarget() 
    {
        // Rebuilt from every child of toolBottlesParent, enabling each trigger; ShowRandomTips
        // then reads element 0, which throws if there are no children.
        _allTools = new List<RectTransform>();
        foreach (Transform child in toolBottlesParent)
        {
            child.GetComponent<CollisionTriggerTool>().enabled = true;
            _allTools.Add(child.GetComponent<RectTransform>());
        }
        ShowRandomTips();

    }

    /// <summary>
    /// Shuffles 0 to 8 by repeatedly drawing and removing a random remaining index. Target slot i
    /// gets shuffled entry i, triggers are enabled only on the tool children named by the first
    /// childCount entries, and drag callbacks go on all nine. Example: with three targets and a
    /// shuffle starting 4, 0, 7, the targets show 4, 0 and 7, and only tool children 4, 0 and 7 can
    /// trigger. Needs at least nine tool children and at most nine targets.
    /// </summary>
    void InitRandomTarget() 
    {
        //Random Target
        List<int> allTargets = new List<int>();
        for (int i = 0; i < 9; i++)
        {
            allTargets.Add(i);
        }
        List<int> showTargets = new List<int>();
        while (allTargets.Count != 0)
        {
            int rIndex = Random.Range(0, allTargets.Count);
            showTargets.Add(allTargets[rIndex]);
            allTargets.RemoveAt(rIndex);
        }

        for (int i = 0; i < targetBottlesParent.childCount; i++)
        {
            Transform target = targetBottlesParent.GetChild(i);
            DisplaySpriteFrames bottle = target.GetComponent<DisplaySpriteFrames>();
            bottle.displayIndex = showTargets[i];
        }

        _allTools = new List<RectTransform>();
        //Random Tool
        for (int i = 0; i < showTargets.Count; i++)
        {
            Transform bottle = toolBottlesParent.GetChild(showTargets[i]);

            if(i < targetBottlesParent.childCount)
            {
                CollisionTriggerTool tool = bottle.GetComponent<CollisionTriggerTool>();
                tool.enabled = true;
                _allTools.Add(tool.GetComponent<RectTransform>());
            }

            UGUIDrag drag = bottle.GetComponent<UGUIDrag>();
            drag.OnPrevBeginDragAction += OnBottleBeginDrag;
            drag.OnEndDragAction += OnBottleEngDrag;
        }

        if (handTip)
        {
            handTip.gameObject.SetActive(true);
            handTip.anchoredPosition = _allTools[0].anchoredPosition;
            // Loops the hand from the first tool's position to (0, -175) every 1.6 s, restarting
            // each loop.
            handTip.DOAnchorPos(new Vector2(0, -175), 1.6f).SetLoops(-1);
        }
    }

    void ShowRandomTips() 
    {
        if (handTip)
        {
            handTip.gameObject.SetActive(true);
            // Kills any earlier loop so repeated calls don't stack tweens on the hand.
            handTip.DOKill();
            handTip.anchoredPosition = _allTools[0].anchoredPosition;
            handTip.DOAnchorPos(new Vector2(0, -175), 1.6f).SetLoops(-1);
        }
    }

    void OnBottleBeginDrag(UGUIDrag tool, PointerEventData data)
    {
    }

    void OnBottleEngDrag(UGUIDrag tool, PointerEventData data) 
    {
        // Returns the bottle's inner animator to its default state whenever a drag ends.
        tool.transform.GetChild(0).GetComponent<Animator>().Play("1default");
    }

    public void OnBottleHover(CollisionTriggerTool tool) 
    {
        Debug.Log("OnBottleHover");

        // One pour at a time; the flag is cleared only by OnBowlAnimationDone.
        if (_isPouring)
            return;
        _isPouring = true;

        MakeupPageManager.Instance.PlayRandomSoundImmediately();
        AudioManager.Instance.PlaySoundEffect("Sounds/LV1/open_bottle", 1, 0.7f);

        int index = tool.transform.GetChild(0).GetComponent<MagicBottle>().displayIndex;
        Color waterColor = waterColors[index];
        Color32 color32 = new Color(waterColor.r, waterColor.g, waterColor.b, waterColor.a);
        // Alpha is forced to full, so the water is opaque whatever alpha the palette entry has.
        color32.a = 255;

        _allTools.Remove(tool.GetComponent<RectTransform>());
        ShowTargetBottle(index);
        // Starts 2.5 s later and runs 0.7 s from the material's current _Color; the material
        // object is shared, so every renderer using it changes.
        DOTween.To(GetWaterColor, SetWaterColor, color32, 0.7f).SetDelay(2.5f);

        // The trigger and drag are disabled before the move, so the same bottle can't hover again
        // or be dragged mid-pour.
        tool.enabled = false;
        tool.SetDragEnable(false);
        tool.transform.DOMove(pourPosition.position, 0.5f).OnComplete(()=> 
        {
            Animator animator = tool.transform.GetChild(0).GetComponent<Animator>();
            StartCoroutine(Pour(animator, tool));
        });

    }
    /// <summary>
    /// Number of target slots filled so far, which is also the index of the next slot; Update stops
    /// idle hints once it reaches 3.
    /// </summary>
    int pourIndex;

    /// <summary>
    /// Greys every target whose displayIndex matches, so duplicates are all greyed.
    /// </summary>
    void HideTargetBottle(int index) 
    {
        for (int i = 0; i < targetBottlesParent.childCount; i++)
        {
            Transform target = targetBottlesParent.GetChild(i);
            DisplaySpriteFrames bottle = target.GetComponent<DisplaySpriteFrames>();

            if(bottle.displayIndex == index)
            {
                target.GetComponent<Image>().DOColor(Color.gray, 0.5f);
            }
        }
    }
    void ShowTargetBottle(int index)
    {
        // Post-increment: the first pour uses child 0 and leaves pourIndex at 1; more pours than
        // target children would make GetChild throw.
        Transform target = targetBottlesParent.GetChild(pourIndex++);
        target.GetComponent<DisplaySpriteFrames>().displayIndex = index;
        target.GetComponent<Image>().DOFade(1, 0.3f);

        // Once every slot is filled, all tool bottles stop taking raycasts and can't be picked up.
        if (pourIndex == targetBottlesParent.childCount)
        {
            foreach (Transform child in toolBottlesParent)
            {
                child.GetComponent<Image>().raycastTarget = false;
            }
        }

    }

    /// <summary>
    /// Getter and SetWaterColor setter let DOTween.To tween the material's _Color property.
    /// </summary>
    Color GetWaterColor() 
    {
        return waterMat.GetColor("_Color");
    }

    void SetWaterColor(Color color) 
    {
        waterMat.SetColor("_Color", color);
    }

    IEnumerator Pour(Animator animator, CollisionTriggerTool tool)
    {
        animator.Play("2open");
        // The animator takes the new state at its next update.
        yield return null;

        // Waits while the open state is current and ends once the animator has moved on.
        while (animator.GetCurrentAnimatorStateInfo(0).IsName("2open"))
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        // Post-increment plays the clip at the current index, so the first pour plays anims[0].
        PlayBowlAnimation(_bowlAnimationIndex++);

        yield return new WaitForSeconds(1);

        ShowPourParticle(tool);

        // The next state is reported only during a transition, so this exits as soon as the
        // transition toward the empty-bottle state begins.
        while (!animator.GetNextAnimatorStateInfo(0).IsName("4kongpingzi"))
        {
            yield return null;
        }

        tool.GetComponent<UGUIDrag>().BackPosition();
    }

    void ShowPourParticle(CollisionTriggerTool tool)
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/LV1/pouring", 1, 0);
        MagicBottle mBottle = tool.transform.GetChild(0).GetComponent<MagicBottle>();
        // The bottle's slot 3 is the spout; a fresh particle is loaded and spawned each pour,
        // drifts to the bowl centre over 2 s, then stops emitting.
        Transform pourPosition = mBottle.slots[3];
        Transform pourParticle = Resources.Load<Transform>("BottlePour");
        Transform particle = Instantiate(pourParticle);
        particle.transform.position = pourPosition.transform.position + new Vector3(0.2f, 0, 0);
        particle.DOMove(bowlCenter.position, 2.0f).OnComplete(()=> 
        {
            particle.GetComponent<ParticleSystem>().Stop();
        });
    }

    public void OnSpoonHover(CollisionTriggerTool tool) 
    {
    }

    /// <summary>
    /// Waits delay seconds, then invokes callBack.
    /// </summary>
    IEnumerator delayCallFunc(float delay, System.Action callBack) 
    {
        yield return new WaitForSeconds(delay);
        callBack();
    }


    protected override void OnShow()
    {
        base.OnShow();
        
    }

    void PlayBowlAnimation(int index) 
    {
        StartCoroutine(BowlAnimation(index));
    }

    IEnumerator BowlAnimation(int index) 
    {
        bowlArmature.animator.Play(bowlArmature.anims[index]);
        bowlArmature.animator.speed = 1;
        // The animator takes the new state at its next update.
        yield return null;

        while (true)
        {
            // A finished clip has normalizedTime of at least 1, and a looping clip passes 1 after
            // its first cycle, so either exits then; the transition check avoids reading a state
            // that is still blending.
            if(bowlArmature.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1
                && !bowlArmature.animator.IsInTransition(0))
            {
                break;
            }
            yield return null;
        }

        OnBowlAnimationDone();
    }

    void OnBowlAnimationDone() 
    {
        _isPouring = false;
        Debug.Log("OnBowlAnimationDone: " + _bowlAnimationIndex);

        // Equals 3 only after the third pour's bowl clip; the spoon waits 4 s, slides 768 units
        // left from where it is, and then the hand points at it.
        if (_bowlAnimationIndex == 3)
        {
            toolSpoon.gameObject.SetActive(true);
            toolSpoon.DOAnchorPosX(-768f, 0.5f).SetRelative().SetDelay(4).OnComplete(()=> 
            {
                if (handTip)
                {
                    handTip.DOKill();
                    handTip.gameObject.SetActive(true);
                    handTip.anchoredPosition = toolSpoon.GetComponent<RectTransform>().anchoredPosition;
                    handTip.DOAnchorPos(new Vector2(0, -175), 1.6f).SetLoops(-1);
                }
            });
        }
    }

    /// <summary>
    /// Seconds without a mouse press while the hand is hidden.
    /// </summary>
    float intervalTick = 0;
    private void Update()
    {
        // Holding the button resets the count on every frame it is down.
        if (Input.GetMouseButton(0))
        {
            intervalTick = 0;
        }

        // Example: with two slots filled and the hand hidden, 8 s without a press shows the hand
        // again and restarts the count.
        if (!handTip.gameObject.activeSelf && pourIndex < 3)
        {
            intervalTick += Time.deltaTime;
            if (intervalTick > 8)
            {
                intervalTick = 0;
                ShowRandomTips();
            }
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

}
