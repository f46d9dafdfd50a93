/*
 * Runs the bath level's play area: a story intro, a run of drag tools applied to a character
 * armature, then a final cloth tool that ends the level. Drag tools call the public hover
 * handlers, which fade slots, play armature animations and return tools; each finished tool goes
 * through SetToolDone. SetToolDone counts completed entries in tools, enables the next one in
 * array order, and calls OnGameDone when five are complete. That reveals the cloth plate, and
 * OnClothHover hands off to BathPageManager.SetLevelComplete. _isGameStart and _isGameDone bound
 * the span in which Update plays a periodic laugh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class BathGameViewController : BaseView
{
    [Space]
    public Bone2D.Armature mainArmature;
    [Space]
    public Transform container;
    [Space]
    public UIToolCompleteCheck[] tools;

    /// <summary>
    /// Advanced once per SetToolDone call, whichever tool finished.
    /// </summary>
    int _currentToolIndex;
    public Level2Story story;

    public bool debugTest;

    public FoamTool spongeTool;
    public FoamCleanTool towelTool;
    public Transform faceTarget;

    public TweezerPlate plate;


    /// <summary>
    /// Seconds since the last laugh, counted only while _isGameStart is set and _isGameDone is not.
    /// </summary>
    float _smileTick = 0f;
    bool _isGameDone = false;
    bool _isGameStart = false;

    public void ShowStory(System.Action callBack)
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        story.OnStoryEnd += () =>
        {
            callBack();
            InitSpongeTool();
        };
        // With debugTest on, the story is skipped and OnStoryEnd never fires here, so the sponge
        // and towel listeners are attached at once.
        if (debugTest)
        {
            callBack();
            InitSpongeTool();
        }
        else
        {
            story.StartStory();
        }
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    public void ZoomInBody()
    {
        container.DOScale(1.5f, 0.4f).SetEase(Ease.OutBack);
        container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), 0.4f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Uses the same 0.4 s OutBack tween as ZoomInBody; the optional callback runs when the move
    /// finishes.
    /// </summary>
    public void ZoomInHead(System.Action callBack = null)
    {
        container.DOScale(1.8f, 0.4f).SetEase(Ease.OutBack);
        container.DOLocalMove(new Vector3(-0.5f, -2.6f, 0), 0.4f).SetEase(Ease.OutBack).OnComplete(()=>{
            if(callBack!=null)
                callBack();
        });
    }

    public void ZoomOut(System.Action callBack=null)
    {
        container.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
        container.DOLocalMove(new Vector3(0, 0f, 0), 0.4f).SetEase(Ease.OutBack).OnComplete(()=>{
            if(callBack!=null)
                callBack();
        });
    }

    void ShowMagicParticle()
    {
        Transform prefab = Resources.Load<Transform>("MagicParticle");
        Transform go = GameObject.Instantiate(prefab);
        go.gameObject.SetActive(true);
    }

    public void OnToolTouchBegin(CollisionTriggerTool tool)
    {

    }

    public void OnToolTouchEnd(CollisionTriggerTool tool)
    {
        
    }

    /// <summary>
    /// Locks input, parks the tool beside the target's first child and plays armature animation 10;
    /// the tool is marked done only after it has tweened back home.
    /// </summary>
    public void OnTool1Hover(CollisionTriggerTool tool)
    {
        BlockLayer.Show("BlockLayer2");
        tool.SetDragEnable(false);
        Vector3 pos = tool.currentCollider.transform.GetChild(0).position;
        // Snaps beside the target, then drifts 1.8 units right over 5 s until animation 10 ends
        // and DOKill stops it.
        tool.transform.DOMove(pos + new Vector3(-1f, 1.9f), 0.3f).OnComplete(() =>
        {
            tool.transform.DOMoveX(1.8f, 5f).SetRelative();
        });
        mainArmature.animator.speed = 1f;
        mainArmature.PlayAnimationByIndex(10, () =>
        {
            BlockLayer.Remove();
            tool.transform.DOKill();
            tool.drager.BackPosition();

            BathPageManager.Instance.quanpingsmallParticle.transform.position = pos;
            BathPageManager.Instance.quanpingsmallParticle.Play();

            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            // Completion is registered here so it runs only after BackPosition's return tween
            // ends.
            tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
            {
                SetToolDone(tool.gameObject);
                tool.SetDragEnable(false);
                tool.enabled = false;
            };
        });
    }

    public void OnTool2Hover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        // Parks the bottle just left of and below the target, then opens the second-shampoo
        // picker.
        var selfTargetPos = tool.currentCollider.transform.GetChild(0).position + new Vector3(-1f,-0.3f);
        tool.transform.DOMove(selfTargetPos, 0.3f).OnComplete(() =>
        {
            BathPageManager.Instance.uiController.ShowSecondShampoo();
        });
    }

    public void OnShampooSelected(GameObject go)
    {
        // The chosen object's sibling index becomes the foam slot's display index, so the choices
        // must be ordered like that slot's displays.
        var index = DisplayGameObjects.GetIndexInParent(go);
        Transform shampoo = tools[1].transform;
        Bone2D.Slot displayFoamSlot = shampoo.GetComponentInChildren<Bone2D.Armature>().transform.Find("slots/bath foam_1").GetComponent<Bone2D.Slot>();
        displayFoamSlot.displayIndex = index;
    }

    public void OnShampooConfirmed()
    {
        CollisionTriggerTool tool = tools[1].GetComponent<CollisionTriggerTool>();

        // Input stays blocked until armature animation 4 ends, after the 1 s delay below.
        BlockLayer.Show("BlockLayer2");
        AudioManager.Instance.PlaySoundEffect("Sounds/LV2/shampoo_pour",1f,1.2f);
        AudioManager.Instance.PlaySoundEffect("Sounds/LV2/shampoo_pour",1f,2.2f);
        tool.GetComponentInChildren<Bone2D.Armature>().PlayAnimationByIndex(1, () =>
        {
            BathPageManager.Instance.quanpingsmallParticle.transform.position = tool.transform.position;
            BathPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            tool.enabled = false;
            tool.drager.BackPosition();
        });

        // Runs alongside the bottle's animation 1; the tool is marked done only at the end of this
        // chain.
        mainArmature.PlayAnimationByIndex(7, () => {
            AudioManager.Instance.PlaySoundEffect("Level2/jump",1f,2f);
            AudioManager.Instance.PlaySoundEffect("Level2/laugh2",1f,5f);
            // From here Update starts counting toward the periodic laugh.
            _isGameStart = true;
            StartCoroutine(DelayCallBack(1f,()=>{
                mainArmature.PlayAnimationByIndex(4, ()=>{
                    BlockLayer.Remove();
                    SetToolDone(tool.gameObject);
                    tool.SetDragEnable(false);
                    tool.enabled = false;
                });
            }));

        });
    }

    public void OnTool3Hover(CollisionTriggerTool tool)
    {

    }

    /// <summary>
    /// Links the sponge and towel: a finished foam coat swaps in the towel with a 4 s hand hint
    /// toward faceTarget. A finished wipe swaps the sponge back, snapped home, and marks tools[2]
    /// done. Each call adds another pair of listeners.
    /// </summary>
    void InitSpongeTool()
    {
        spongeTool.onAddComplete.AddListener(()=>{
            spongeTool.StopSounds();
            spongeTool.enabled = false;
            spongeTool.SetDragEnable(false);
            spongeTool.gameObject.SetActive(false);
            towelTool.gameObject.SetActive(true);

            BathPageManager.Instance.uiController.ShowHandTip(towelTool.transform.position, faceTarget.position,1.5f);
            StartCoroutine(DelayCallBack(4f,()=>{
                BathPageManager.Instance.uiController.HideHandTip();
            }));

        });

        towelTool.onCleanComplete.AddListener(()=>{
            Debug.Log("On Clean Complete!!");
            towelTool.StopSounds();
            towelTool.enabled = false;
            towelTool.SetDragEnable(false);
            towelTool.gameObject.SetActive(false);
            spongeTool.gameObject.SetActive(true);
            // Immediately makes BackPosition place the sponge without a return tween.
            spongeTool.GetComponent<UGUIDrag>().backEffect = UGUIDrag.DragBackEffect.Immediately;
            spongeTool.GetComponent<UGUIDrag>().BackPosition();
            SetToolDone(tools[2].gameObject);
        });
    }

    /// <summary>
    /// Each call fades the touched slot by 0.01 alpha, so a fully opaque slot needs 100 calls. At
    /// zero its collider is removed, progress is broadcast, and the removal callback sends the tool
    /// home and marks it done.
    /// </summary>
    public void OnTool4Hover(CollisionTriggerTool tool)
    {
        Bone2D.Slot go = tool.currentCollider.GetComponent<Bone2D.Slot>();
        Color c = go.color;
        c.a -= 0.01f;
        // Uses <= and a clamp because repeated float steps of 0.01 may pass zero rather than land
        // on it.
        if(c.a <= 0f)
        {
            c.a = 0;
            tool.RemoveCurrentCollider(()=>{
                tool.drager.BackPosition();
                tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                {
                    SetToolDone(tool.gameObject);
                    tool.StopSounds();
                };              
                tool.SetDragEnable(false);
                tool.enabled = false;
            },false);
            // Progress counts colliders, not alpha: with totalColliderCount 4 and
            // targetColliderCount 1, (4 - 1) / 4 = 0.75.
            var percent = (float)(tool.totalColliderCount - tool.targetColliderCount) / (float)tool.totalColliderCount;
            Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress",tool.name, percent);
            BathPageManager.Instance.quanpingsmallParticle.transform.position = go.transform.position;
            BathPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            
        }
        go.color = c;
    }

    /// <summary>
    /// Fades at 0.005 per call, so 200 calls from full alpha, and reports progress on every call
    /// from this slot's own fade. At alpha 0.6 it reports 1 - 0.6 = 0.4.
    /// </summary>
    public void OnTool5Hover(CollisionTriggerTool tool)
    {
        Bone2D.Slot s = tool.currentCollider.GetComponent<Bone2D.Slot>();
        Color c = s.color;
        c.a -= 0.005f;

        float p = 1 - c.a;
        Messenger.DispatchEvent<string,float>("event_set_progress_indicator_progress",tool.name,p);

        if(c.a <= 0f)
        {
            c.a = 0;
            tool.RemoveCurrentCollider(()=>{
                tool.SetDragEnable(false);
                tool.drager.BackPosition();
                tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                {
                    SetToolDone(tool.gameObject);
                    tool.StopSounds();
                };
            },false);
            BathPageManager.Instance.quanpingsmallParticle.transform.position = s.transform.position;
            BathPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            AudioManager.Instance.PlaySoundEffect("Vo/35");
        }
        s.color = c;
    }

    /// <summary>
    /// Final tool: spins, shrinks and jumps into the cloth slot over 0.7 s. It then shows the cloth
    /// and asks BathPageManager to finish the level 1.5 s later.
    /// </summary>
    public void OnClothHover(CollisionTriggerTool tool)
    {
        plate.Hide();
        GameObject cloth = tool.currentCollider.transform.GetChild(0).gameObject;
        tool.SetDragEnable(false);
        tool.enabled = false;
        Vector3 pos = tool.currentCollider.transform.GetChild(0).position;
        tool.transform.DORotate(new Vector3(0f, 0f, 360), 0.7f).SetRelative();
        tool.transform.DOScale(Vector3.zero, 0.7f);
        tool.transform.DOJump(pos, 1f, 1, 0.7f).OnComplete(()=>{
			// A zero duration sends the shrunken tool home at once; 0.5 is then restored for later
			// returns.
			tool.drager.backDuring = 0;
			tool.drager.BackPosition();
            tool.drager.backDuring = 0.5f;
            cloth.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            BathPageManager.Instance.quanpingParticle.Play();
            AudioManager.Instance.PlaySoundEffect("38");
            StartCoroutine(DelayCallBack(1.5f,()=>{
                BathPageManager.Instance.SetLevelComplete();
            }));
            BlockLayer.Remove();
        });
        // Shown after the tweens start and removed in their completion callback.
        BlockLayer.Show("BlockLayer2");
    }

    /// <summary>
    /// Finishes one tool. Its drag is disabled after any later return tween, and a star flies to it
    /// after 1.5 s. After 1.8 s it is told OnComplete, and the game either ends or enables the next
    /// tool.
    /// </summary>
    void SetToolDone(GameObject t)
    {
        CollisionTriggerTool triggerTool = t.GetComponent<CollisionTriggerTool>();
        if (triggerTool)
        {
            triggerTool.drager.OnTweenOverAction += (UGUIDrag obj) =>
            {
                triggerTool.SetDragEnable(false);
            };  
        }


        var image = t.GetComponent<Image>();
        if (image)
        {
            image.raycastTarget = true;
        }

        // The star starts moving 0.5 s after it is spawned, 0.2 units right of the tool, and is
        // destroyed on arrival.
        StartCoroutine(DelayCallBack(1.5f,()=>{
            AudioManager.Instance.PlaySoundEffect("UI/tool_done");
            Transform prefab = Resources.Load<Transform>("StarAnimImage");
            Transform StarAnimImage = GameObject.Instantiate<Transform>(prefab);
            StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0), 0.5f).SetDelay(.5f).OnComplete(()=>{
                GameObject.Destroy(StarAnimImage.gameObject);
            });
        }));

        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        BathPageManager.Instance.quanpingParticle.Play();
        // Runs after OnComplete has been sent, so the tool just finished can already count as
        // Complete below.
        StartCoroutine(DelayCallBack(1.8f,()=>{
            t.SendMessage("OnComplete");
            _currentToolIndex++;
            int n = 0;
            for(int i = 0;i<tools.Length;i++)
            {
                UIToolCompleteCheck c = tools[i];
                if(c.Complete)
                {
                    n++;
                }
            }
            // Exactly five completed entries end the game. Otherwise the next tool is picked by
            // call count rather than by which tool finished, so tools are expected to finish in
            // array order.
            if(n == 5)
            {
                OnGameDone();
            }else
            {
                var currentTool = tools[_currentToolIndex];
                currentTool.SetTouchEnable(true);
            }

        }));
    }

    public void ShowClothTool()
    {
        AudioManager.Instance.PlaySoundEffect("37");
        plate.Show();   
    }


    /// <summary>
    /// Stops the laugh timer, plays armature animation 5 and then reveals the cloth plate.
    /// </summary>
    public void OnGameDone()
    {
        _isGameDone = true;
        AudioManager.Instance.PlaySoundEffect("Vo/36");
        AudioManager.Instance.PlaySoundEffect("Level2/jump",1f,3f);
        mainArmature.PlayAnimationByIndex(5,()=>{
            ShowClothTool();
        });
    }

    /// <summary>
    /// Runs callBack after delay seconds on this component; a null callback is ignored.
    /// </summary>
    IEnumerator DelayCallBack(float delay,System.Action callBack)
    {
        yield return new WaitForSeconds(delay);
        if(callBack != null)
        {
            callBack();
        }
    }

    /// <summary>
    /// Plays a laugh every 12 s between shampoo confirmation and game end.
    /// </summary>
    public void Update()
    {
        if(_isGameDone)
        {
            return;
        }
        if(!_isGameStart)
        {
            return;
        }
        _smileTick += Time.deltaTime;
        // Resetting to 0 drops any overshoot, so laughs come slightly more than 12 s apart.
        if(_smileTick >= 12f)
        {
            _smileTick = 0;
            AudioManager.Instance.PlaySoundEffect("Level2/laugh2");
        }
    }
}
