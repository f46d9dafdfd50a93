/*
 * Sprays foam over a grid of check points as the tool is dragged, and lets cleaning tools remove
 * it by position. Start keeps the check points and an empty map from point key to spawned foam.
 * Each drag step calls AddFoam, which fills every free point near the trigger, animates the new
 * foam and broadcasts progress; RemoveFoam deletes foam within a radius. foamCount, the number of
 * filled points, is what the cleaning tools sum, and ResetStatus undoes foam, map and completion
 * unless keepStatus is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FoamTool : BaseTool
{
    [Space]
    [Header("Foam Tool Setting")]
    public ScribbleCheckData checkData;

    public Transform foamPrefab;
    public Transform foamAddContainer;

    [Header("Sound Effect")]
    public AudioClip addFoamSound;
    public AudioClip removeFoamSound;
    public string addFoamSoundPath;
    public string removeFoamSoundPath;

    private List<Vector2> foamZonePoints;
    /// <summary>
    /// One foam per check point at most, keyed by the point's coordinates as text; its size is
    /// foamCount.
    /// </summary>
    private Dictionary<string, Transform> foamsDictionary;
    public UnityEngine.Events.UnityEvent onAddComplete;
    /// <summary>
    /// Guards onAddComplete so it is raised once until ResetStatus clears it.
    /// </summary>
    private bool m_isComplete;
    /// <summary>
    /// Share of check points that must be filled; it also scales the broadcast progress.
    /// </summary>
    public float addFoamCompleteRate = 0.95f;

    [Header("Random Offset/Scale")]
    public float randomOffset = 0.25f;
    public float randomScale = 0.5f;

    public int foamCount
    {
        get { return foamsDictionary.Count; }
    }

    protected override void Start()
    {
        base.Start();
        foamZonePoints = checkData.checkPoints;
        foamsDictionary = new Dictionary<string, Transform>();
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragTool(drag, eventData);
        AddFoam(drag.triggerPos.position);
    }

    /// <summary>
    /// The cleaning tools call this at drag begin. When the shared current tool is a FoamTool, its
    /// animation is reset, it is deselected, and its image gets the default sprite back if a used
    /// sprite is set.
    /// </summary>
    public static void DisableCurrentFoamTool()
    {
        if (currentTool != null)
        {
            if (currentTool is FoamTool)
            {
                currentTool.ResetAnim();
                var foamTool = currentTool as FoamTool;
                currentTool = null;
                if (foamTool.tool_used_sprite != null)
                {
                    foamTool.tool_default_Image.sprite = foamTool.m_tool_default_sprite;
                }
            }
        }
    }

    public override void ResetStatus()
    {
        ResetAnim();

        if (!string.IsNullOrEmpty(dragingToolSoundPath))
        {
            AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
        }

        if (dragingToolSound && !string.IsNullOrEmpty(m_dragingToolSoundId))
        {
            AudioManager.Instance.StopMusicByPath(m_dragingToolSoundId);
        }

        if (tool_default_Image)
        {
            tool_default_Image.sprite = m_tool_default_sprite;
        }

        if (!keepStatus)
        {
            // Destruction waits for each shrink tween, so the child count does not change during
            // this loop and every child is reached.
            for (int i = 0; i < foamAddContainer.childCount; i++)
            {
                RemoveFoarmAnim(foamAddContainer.GetChild(i));
            }
            if (currentTool != null)
            {
                if (currentTool is FoamTool)
                {
                    currentTool = null;
                }
            }
            // foamCount drops to 0 at once, before the shrinking foam is gone.
            ClearFoamData();
            m_isComplete = false;
        }
    }

    public override void InitStatus()
    {
    }

    public void AddFoam(Vector3 worldPos)
    {
        var localPoint = (Vector2)foamAddContainer.InverseTransformPoint(worldPos);
        for (int i = 0; i < foamZonePoints.Count; i++)
        {
            var p = foamZonePoints[i];
            var key = p.x + "-" + p.y;
            // Free points closer than a hundredth of the grid width get foam, e.g. width 40 gives
            // 0.4 local units; several points can fill in one call.
            if (!foamsDictionary.ContainsKey(key) && Vector2.Distance(localPoint, p) < checkData.gridSize.x * 0.01f)
            {
                var foam = Instantiate(foamPrefab);
                foam.parent = foamAddContainer;
                foam.localScale = Vector3.zero;
                foam.localPosition = new Vector3(p.x + UnityEngine.Random.Range(-randomOffset, randomOffset), p.y + UnityEngine.Random.Range(-randomOffset, randomOffset), -foamAddContainer.childCount * 0.01f);
                // After growing for 0.3 seconds the foam starts an endless yoyo that adds 0.1 to
                // each scale axis over 2 seconds and back, so it keeps pulsing.
                foam.DOScale(foamPrefab.localScale.x + UnityEngine.Random.Range(-randomScale, randomScale), 0.3f).OnComplete(() =>
                {
                    foam.DOScale(Vector3.one * .1f, 2f).SetRelative(true).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
                });
                foamsDictionary[key] = foam;

                if (addFoamSound)
                {
                    AudioManager.Instance.PlaySoundEffect(addFoamSound);
                }
                else if (!string.IsNullOrEmpty(addFoamSoundPath))
                {
                    AudioManager.Instance.PlaySoundEffect(addFoamSoundPath);
                }

                // With rate 0.95, 95 of 100 points gives 0.95 / 0.95 = 1, 50 points gives about
                // 0.53, and a fully covered grid gives about 1.05.
                float posOffset = (float)this.foamsDictionary.Count / this.checkData.checkPoints.Count;
                float scaleOffset = 1 / addFoamCompleteRate * posOffset;//修改进度条完成比例为completeRate时，进度条完成
                Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", base.name, scaleOffset);

                float pertent = (float)foamsDictionary.Count / (float)checkData.checkPoints.Count;
                // The same share as above, tested against the rate; e.g. 95 of 100 at rate 0.95
                // completes.
                if (!m_isComplete && pertent >= addFoamCompleteRate)
                {
                    m_isComplete = true;
                    onAddComplete.Invoke();
                    // Once completion fires, no further points are filled in this call.
                    return;
                }
            }
        }
    }

    public void RemoveFoam(Vector3 worldPos, float radius)
    {
        var localPoint = (Vector2)foamAddContainer.InverseTransformPoint(worldPos);
        for (int i = 0; i < foamZonePoints.Count; i++)
        {
            var p = foamZonePoints[i];
            var key = p.x + "-" + p.y;
            // Radius is in container-local units, matching the check points.
            if (foamsDictionary.ContainsKey(key) && Vector2.Distance(localPoint, p) < radius)
            {
                RemoveFoarmAnim(foamsDictionary[key]);
                foamsDictionary.Remove(key);
            }
        }
    }

    private void RemoveFoarmAnim(Transform foam)
    {
        if (removeFoamSound)
        {
            AudioManager.Instance.PlaySoundEffect(removeFoamSound);
        }
        else if (!string.IsNullOrEmpty(removeFoamSoundPath))
        {
            AudioManager.Instance.PlaySoundEffect(removeFoamSoundPath);
        }

        // The foam shrinks to zero over 0.25 seconds before its object is destroyed.
        foam.DOScale(0f, 0.25f).OnComplete(() =>
        {
            Destroy(foam.gameObject);
        });
    }

    public void ClearFoamData()
    {
        foamsDictionary.Clear();
    }

    void OnDisable()
    {
        // Ends any drag in progress with no pointer data when the component is disabled.
        OnDragToolEnd(m_drag, null);
    }
}
