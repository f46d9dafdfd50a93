/*
 * Guides a three-step cola popup: drop the cup, tap the add button, drop the lid. Showing the
 * popup slides the cup in; dropping the cup on its target snaps it there and enables the add
 * button with a tap hint. Tapping pours through the cup armature's animation, then slides in the
 * lid with a looping drag hint. Dropping the lid snaps and turns it, plays the done particle, and
 * after a short input block closes the popup and reports to the game view.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MakeColaPopupController : BasePopUp {
    public RectTransform handTip;
    public RectTransform handClickTip;
    public RectTransform toolColaCup;
    public RectTransform toolColaCupLid;
    public RectTransform addColaButton;
    public ParticleSystem doneParticle;
    public RectTransform addColaPos;

    private void Awake() {

    }

    protected override void OnUnlockContents() {
        
    }

    protected override IEnumerator Start() {
        // Assigned before base.Start runs, so it is already in place for that call.
        checkViewLoaded = CinemaPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnStart() {
        base.OnStart();
    }

    protected override void OnShow() {
        base.OnShow();
        ShowColaCupTool();
    }

    void ShowColaCupTool() {
        toolColaCup.gameObject.SetActive(true);
        // Slides 768 units left from wherever it sits in the layout.
        toolColaCup.DOAnchorPosX(-768, 0.5f).SetRelative();
    }

    void ShowColaLidTool() {
        toolColaCupLid.gameObject.SetActive(true);
        toolColaCupLid.DOAnchorPosX(-768, 0.5f).SetRelative().OnComplete(() => {
            ShowUseColaLidToolIndicator();
        });
    }

    void ShowClickAddColaButtonIndicator() {
        handClickTip.gameObject.SetActive(true);
        // The button ignores taps until the cup has landed.
        addColaButton.GetComponent<Image>().raycastTarget = true;
    }

    void ShowUseColaLidToolIndicator() {
        handTip.gameObject.SetActive(true);
        // Loops forever, until the lid is dropped.
        handTip.DOAnchorPos(addColaPos.anchoredPosition + new Vector2(0f, 100f), 1.6f).SetLoops(-1);
    }

    public void OnColaCupHoverTarget(CollisionTriggerTool tool) {
        tool.SetDragEnable(false);

        Vector3 targetColBottomPos = tool.currentCollider.transform.position;
        tool.transform.DOJump(targetColBottomPos, 0.5f, 1, 0.5f).OnComplete(() => {
            ShowClickAddColaButtonIndicator();
        });
    }

    public void OnColaCupLidHoverTarget(CollisionTriggerTool tool) {
        // 触发后隐藏，因为很多人搞不明白让合上杯盖，这提示无意义或者误导
	    handTip.DOKill();
	    handTip.gameObject.SetActive(false);
        
        tool.SetDragEnable(false);

        Vector3 targetColUpPos = tool.currentCollider.transform.position;
        // The rotation and the jump run together over the same 0.5s.
        tool.transform.DORotate(new Vector3(0, 0, -330), 0.5f).SetRelative();
        tool.transform.DOJump(targetColUpPos, 0.5f, 1, 0.5f).OnComplete(() => {
            doneParticle.Play();
            StartCoroutine(OnFinished());
        });
    }

    public void OnAddColaClick(Image btn) {
        // Turned off at once so a second tap can't start the pour again.
        btn.raycastTarget = false;

        DisplaySpriteFrames display = btn.GetComponent<DisplaySpriteFrames>();
        display.displayIndex = 1;

        handClickTip.gameObject.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("Sounds/LV5/pour", 1f, 1f);

        Bone2D.Armature ani = toolColaCup.GetComponentInChildren<Bone2D.Armature>();
        // The frame reset and the lid wait until the pour animation ends.
        ani.PlayAnimationByIndex(0, () => {
            display.displayIndex = 0;
            ShowColaLidTool();
        });
    }

    IEnumerator OnFinished() {
        BlockLayer.Show();
        yield return new WaitForSeconds(0.5f);
        BlockLayer.Remove();

        Close();
        CinemaPageManager.Instance.gameViewController.OnColaMakeDone(this);
    }

    protected override void OnClose() {
        base.OnClose();

        GamePageManager.gamePageInstance.ResetSoundRandCount();
    }


    

}
