/*
 * Runs a jigsaw popup. On show, every piece under topParts flies to the bottomPartsPoints child
 * with the same name, and dragging is disabled until the flight ends. When a dragged piece reaches
 * its target, OnPartHover snaps and spins it home, reparents it under topParts and restores name
 * order with Sort. It also counts the piece. Once the count equals the number of bottom points,
 * Complete fades the pieces and plays the finish effect. It then closes the popup, and OnFinished
 * fires through the close event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class JigsawSecondPopController : BasePopUp
{
    [Space]
    public Transform topPartsPoints;
    public Transform topParts;
    public Transform bottomPartsPoints;

    public Image part1;
    public Image part2;
    public Image part3;
    public Image part4;
    public Image part5;
    public Image mask1;
    public Image maskLight;
    /// <summary>
    /// Pieces placed so far. Completion compares it with bottomPartsPoints.childCount.
    /// </summary>
    private int m_Count = 0;

    public RectTransform handTip;

    public Text currentText;
    public Text totalText;
    public Image doneImage;
    public string crackSoundName = "UI/puzzle";
    public Action OnFinished;

    public ParticleSystem doneParticle;
    /// <summary>
    /// Filled once in Init with every piece. Sort uses it to restore sibling order.
    /// </summary>
    List<Transform> m_Childs = new List<Transform>();
    protected override void OnStart()
    {
        base.OnStart();
        // The displayed total is the same number that triggers completion.
        totalText.text = bottomPartsPoints.childCount.ToString();
    }

    protected override void OnShow()
    {
        base.OnShow();
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        yield return new WaitForSeconds(0.3f);
        AudioManager.Instance.PlaySoundEffect(crackSoundName);
        for (int i = 0; i < topParts.childCount; i++)
        {
            var from = topParts.GetChild(i);
            // Each piece needs a bottom point with the same name. Otherwise Find returns null and
            // the next line throws.
            var to = bottomPartsPoints.Find(from.name);
            from.DOLocalMove(to.localPosition, 2).SetEase(Ease.InOutQuart);
            from.DOScale(to.localScale, 2);
            // FastBeyond360 keeps rotations larger than 360 degrees instead of taking the shortest
            // way.
            from.DOLocalRotate(to.localEulerAngles, 2, RotateMode.FastBeyond360);
            from.GetComponent<UGUIDrag>().enabled = false;
            m_Childs.Add(from);
        }

        yield return new WaitForSeconds(2f);
        for (int i = 0; i < topParts.childCount; i++)
        {
            var from = topParts.GetChild(i);
            from.GetComponent<UGUIDrag>().enabled = true;
        }
        yield return new WaitForSeconds(0.3f);

        if (handTip)
        {
            handTip.transform.position = bottomPartsPoints.GetChild(0).position;
            handTip.gameObject.SetActive(true);
            // The hint restarts every 2 s, moving from the first bottom point to the first top
            // point.
            handTip.DOMove(topPartsPoints.GetChild(0).transform.position, 2).SetLoops(-1, LoopType.Restart);
        }
    }

    public void OnPartHover(CollisionTriggerTool tool)
    {
        // The tool's currentCollider is the target slot.
        var part = tool.transform;
        var to = tool.currentCollider.transform;
        part.DOMove(to.position, 0.5f);
        part.DOScale(Vector3.one * 1.2f, 0.4f).SetDelay(0.5f);
        AudioManager.Instance.PlaySoundEffect("UI/Click");
        // Timeline: move 0.5 s, scale up to 1.2 from 0.5 to 0.9 s, then shrink and spin 720
        // degrees extra from 1 to 2.5 s. Counting happens only when the spin completes.
        part.DOScale(Vector3.one, 1.5f).SetDelay(1).SetEase(Ease.InBack);
        part.DOLocalRotate(to.localEulerAngles + new Vector3(0, 0, 720), 1.5f, RotateMode.FastBeyond360).SetDelay(1).SetEase(Ease.InOutQuart).OnComplete(() =>
        {
            part.SetParent(topParts);
            Sort();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            m_Count++;
            currentText.text = m_Count.ToString();
            if (m_Count == bottomPartsPoints.childCount)
            {
                BlockLayer.Show("BlockLayer2");
                StartCoroutine(Complete());
            }
        });
        HideLight();
        // Removes the slot collider, the drag component and the tool, so the piece cannot be
        // dragged or matched again while its tweens run.
        Destroy(tool.currentCollider);
        Destroy(tool.drager);
        Destroy(tool);
    }

    private void Sort()
    {
        // Sorts by name, then moves only pieces already back under topParts to their index in the
        // full list. If "b" sits at list index 1, it goes to sibling index 1.
        m_Childs.Sort((x, y) => (string.Compare(x.name, y.name)));
        for (int i = 0; i < m_Childs.Count; i++)
        {
            if (m_Childs[i].parent == topParts)
            {
                m_Childs[i].SetSiblingIndex(i);
            }
        }
    }

    private IEnumerator Complete()
    {
        foreach (Transform item in topParts.transform)
        {
            // Starts fading all pieces at once, then fades in the finished picture over 1 s.
            item.GetComponent<Image>().DOFade(0, 0.3f);
        }
        doneImage.DOFade(1, 1);
        yield return new WaitForSeconds(1);
        doneParticle.transform.position = doneImage.transform.position;
        doneParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        yield return new WaitForSeconds(1.5f);
        BlockLayer.Remove(0);

        // The listener is added just before Close, so OnFinished runs as part of this close.
        onCloseEvent.AddListener(() =>
        {
            if (OnFinished != null)
            {
                OnFinished();
            }
        });
        Close();
    }

    public void ShowLight()
    {
        if (maskLight == null)
        {
            return;
        }
        // Killing first stops a delayed fade-out from HideLight that is still pending from
        // overriding this fade-in.
        maskLight.DOKill();
        maskLight.DOFade(1, 0.2f);
    }

    public void HideLight()
    {
        if (maskLight == null)
        {
            return;
        }
        maskLight.DOKill();
        // The 0.4 s delay keeps the light visible briefly after a piece lands.
        maskLight.DOFade(0, 0.2f).SetDelay(0.4f);
    }
}
