/*
 * Lets the player spread foam over a grid of check points by dragging, and removes it again on
 * request. Start takes the check points and makes an empty map from point key to spawned foam.
 * Each drag step calls AddFoam, which spawns one foam at every free point near the trigger, and
 * RemoveFoam deletes foam within a radius. Completion is raised once, when the filled share of
 * points reaches addFoamCompleteRate, and ResetStatus clears foam, map and completion unless
 * keepStatus is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class FoamGroupTool : BaseTool
{
    [Space]
    [Header("Foam Group Tool Setting")]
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
    /// One entry per occupied check point, keyed by its coordinates as text, so each point holds at
    /// most one foam.
    /// </summary>
    private Dictionary<string, Transform> foamsDictionary;
    public UnityEvent onAddComplete;
    /// <summary>
    /// Set when onAddComplete fires, so it fires only once until ResetStatus clears it.
    /// </summary>
    private bool m_isComplete;
    /// <summary>
    /// Share of check points that must hold foam, e.g. 0.95 of 100 points means the 95th foam
    /// completes.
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
    /// Deselects the current tool when it is a FoamGroupTool and gives it back its default sprite.
    /// </summary>
    public static void DisableCurrentFoamTool()
    {
        if (currentTool != null)
        {
            if (currentTool is FoamGroupTool)
            {
                currentTool.ResetAnim();
                var foamTool = currentTool as FoamGroupTool;
                currentTool = null;
                if (foamTool != null && foamTool.tool_used_sprite != null)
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
            // Foam objects are destroyed only when their shrink tween ends, so the child count
            // stays fixed during this loop and every child is visited.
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
            // The map is emptied at once, so foamCount reads 0 while the removed foam is still
            // shrinking.
            ClearFoamData();
            m_isComplete = false;
        }
    }

    public override void InitStatus()
    {
    }

    public void AddFoam(Vector3 worldPos)
    {
        // Distances are measured in the container's local space, where the check points live.
        var localPoint = (Vector2)foamAddContainer.InverseTransformPoint(worldPos);
        for (int i = 0; i < foamZonePoints.Count; i++)
        {
            var p = foamZonePoints[i];
            var key = p.x + "-" + p.y;
            // A point gets foam when it is empty and closer than a hundredth of the grid width,
            // e.g. grid width 50 gives 0.5 local units; one call can fill several points.
            if (!foamsDictionary.ContainsKey(key) && Vector2.Distance(localPoint, p) < checkData.gridSize.x * 0.01f)
            {
                var foam = Instantiate(foamPrefab);
                foam.parent = foamAddContainer;
                // Starts at zero scale and grows over 0.3 seconds to the prefab's x scale plus a
                // random amount, e.g. 1 plus or minus 0.5.
                foam.localScale = Vector3.zero;
                // childCount already includes this foam, so in an empty container the first one
                // gets z -0.01 and each later one 0.01 lower.
                foam.localPosition = new Vector3(p.x + UnityEngine.Random.Range(-randomOffset, randomOffset), p.y + UnityEngine.Random.Range(-randomOffset, randomOffset), -foamAddContainer.childCount * 0.01f);
                foam.DOScale(foamPrefab.localScale.x + UnityEngine.Random.Range(-randomScale, randomScale), 0.3f);
                foamsDictionary[key] = foam;

                if (addFoamSound)
                {
                    AudioManager.Instance.PlaySoundEffect(addFoamSound);
                }
                else if (!string.IsNullOrEmpty(addFoamSoundPath))
                {
                    AudioManager.Instance.PlaySoundEffect(addFoamSoundPath);
                }

                // Share of check points filled, e.g. 95 of 100 gives 0.95.
                float pertent = (float)foamsDictionary.Count / (float)checkData.checkPoints.Count;
                if (!m_isComplete && pertent >= addFoamCompleteRate)
                {
                    m_isComplete = true;
                    onAddComplete.Invoke();
                    // Once completion fires, returning stops this call from filling any further
                    // points.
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
            // The radius is compared in container-local units, like the add threshold.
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

        // The foam is destroyed only after shrinking to zero over 0.25 seconds.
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
