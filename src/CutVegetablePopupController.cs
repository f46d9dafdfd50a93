/*
 * Runs the cutting minigame in a popup as a chain of tween and animation callbacks, with no state
 * variable. Showing it slides in the carrot and then the knife. Dropping the knife on the carrot
 * cuts it, then brings in the potato and the scraper. The scraper peels the potato and brings the
 * knife back. A knife drop on any vegetable not named carrot finishes the popup and reports to the
 * game view.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CutVegetablePopupController : BasePopUp
{
    public RectTransform handTip;

    [Space]
    public RectTransform carrot;

    public RectTransform potato;
    public RectTransform toolKnife;
    public RectTransform toolScraper;

    [Space]
    public ParticleSystem doneParticle;

    void Awake()
    {
    }

    protected override IEnumerator Start()
    {
        // This is set before the base Start runs, so the base routine sees the game view. The base
        // enumerator is returned unchanged so Unity runs it as this Start coroutine.
        checkViewLoaded = MakeFoodPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnUnlockContents()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    private IEnumerator delayCallFunc(float delay, System.Action callBack)
    {
        yield return new WaitForSeconds(delay);
        callBack();
    }

    protected override void OnShow()
    {
        base.OnShow();

        carrot.gameObject.SetActive(true);
        // SetRelative moves the carrot 768 units right of wherever it starts, and OutBack
        // overshoots before settling. The knife appears only after this slide and voice line
        // begin.
        carrot.DOAnchorPosX(768, 0.5f).SetRelative().SetEase(Ease.OutBack).OnComplete(() =>
        {
            ShowToolKnife();
            AudioManager.Instance.PlaySoundEffect("Vo/57");
        });
    }

    private void ShowToolKnife()
    {
        toolKnife.gameObject.SetActive(true);
        // The knife moves 768 units left in local space, which is the opposite direction to the
        // vegetables.
        toolKnife.DOLocalMoveX(-768, 0.5f).SetRelative().SetEase(Ease.OutBack).OnComplete(() =>
        {
        });
    }

    private void ShowToolScratch()
    {
        toolScraper.gameObject.SetActive(true);
        toolScraper.DOLocalMoveX(-768, 0.5f).SetRelative().SetEase(Ease.OutBack).OnComplete(() =>
        {
        });
    }

    /// <summary>
    /// Drag is disabled first so the tool cannot move while it tweens. The knife lands on the first
    /// child of the "knife" node under the vegetable's second child, then hides. The carrot plays
    /// animation 3 and exits 7.68 units right. Any other vegetable plays animation 5 and ends the
    /// popup.
    /// </summary>
    public void OnToolKnifeHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);

        Transform carrotTransform = tool.currentCollider.transform;
        // GetChild(1) is the second child. The hierarchy must supply it and a "knife" node with a
        // child, or these calls throw.
        Transform startPoint = carrotTransform.GetChild(1);
        tool.transform.DOMove(startPoint.Find("knife").transform.GetChild(0).position, 0.5f).OnComplete(() =>
        {
            tool.gameObject.SetActive(false);
            // Eight cut sounds play 0.5s apart after a 0.5s lead, so they sound at 0.5s through
            // 4.0s.
            StartCoroutine(PlayCutSound(8, "Sounds/LV4/cut"));
            if (carrotTransform.name == "carrot")
            {
                carrotTransform.GetComponent<Bone2D.Armature>().PlayAnimationByIndex(3, () =>
                {
                    doneParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    carrotTransform.transform.DOMoveX(7.68f, 0.7f).SetRelative().SetEase(Ease.InBack).OnComplete(() =>
                    {
                        potato.gameObject.SetActive(true);
                        potato.DOAnchorPosX(768, 0.5f).SetRelative().SetEase(Ease.OutBack).OnComplete(() =>
                        {
                            ShowToolScratch();
                        });
                    });
                });
            }
            else
            {
                carrotTransform.GetComponent<Bone2D.Armature>().PlayAnimationByIndex(5, () =>
                {
                    doneParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    // Input stays blocked through the one-second pause, and OnFinished removes the
                    // block.
                    BlockLayer.Show("BlockLayer2");
                    StartCoroutine(delayCallFunc(1f, () =>
                    {
                        OnFinished();
                    }));

                });
            }
        });
    }

    /// <summary>
    /// Works like the knife handler, but targets the "Scratch" node. After peel animation 4, the
    /// knife is shown again, made draggable and sent back to its start position for the final cut.
    /// </summary>
    public void OnToolScraperHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);

        Transform vegetableTransform = tool.currentCollider.transform;
        Transform startPoint = vegetableTransform.GetChild(1);

        tool.transform.DOMove(startPoint.Find("Scratch").transform.GetChild(0).position, 0.5f).OnComplete(() =>
        {
            tool.gameObject.SetActive(false);
            StartCoroutine(PlayCutSound(5, "Sounds/LV4/seal"));
            vegetableTransform.GetComponent<Bone2D.Armature>().PlayAnimationByIndex(4, () =>
            {
                toolKnife.gameObject.SetActive(true);
                var toolScrape = toolKnife.GetComponent<CollisionTriggerTool>();
                toolScrape.SetDragEnable(true);
                toolScrape.drager.BackPosition();
            });
        });
    }

    /// <summary>
    /// count of 5 plays at 0.5s, 1.0s and so on up to 2.5s. A count of zero or less only waits.
    /// </summary>
    IEnumerator PlayCutSound(int count, string file)
    {
        yield return new WaitForSeconds(0.5f);
        int countIndex = count;
        while (countIndex > 0)
        {
            countIndex--;

            AudioManager.Instance.PlaySoundEffect(file);

            yield return new WaitForSeconds(0.5f);
        }
    }

    private void OnFinished()
    {
        Close();
        BlockLayer.Remove(0f);
        MakeFoodPageManager.Instance.gameViewController.OnCutVegetableDone();
    }

    protected override void OnClose()
    {
        base.OnClose();
    }
}
