/*
 * Washes foam away from several FoamTool instances with a shower-like drag tool. Drag begin plays
 * the shower and deselects any current FoamTool. Each drag step removes foam within the drag's
 * trigger radius from every foam tool, and onCleanComplete is raised on the step where the
 * combined count drops to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class FoamCleanGroupTool : BaseTool
{
    [Space]
    [Header("Foam Clean Group Tool")]
    public ParticleSystem showerParticle;

    public FoamTool[] foamTools;
    public UnityEngine.Events.UnityEvent onCleanComplete;

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolBegin(drag, eventData);

        if (showerParticle)
        {
            showerParticle.Play();
        }

        FoamTool.DisableCurrentFoamTool();

        // trigger event
        m_OnToolStart.Invoke();
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragTool(drag, eventData);

        // Totals are summed before and after removal so completion fires on the step that clears
        // the last foam, e.g. 2 then 0; a step that starts at 0 raises nothing.
        int oldCount = 0;
        for (int i = 0; i < foamTools.Length; i++)
        {
            oldCount += foamTools[i].foamCount;
        }

        for (int i = 0; i < foamTools.Length; i++)
        {
            foamTools[i].RemoveFoam(m_drag.triggerPos.position, drag.triggerRadius);
        }

        int newCount = 0;
        for (int i = 0; i < foamTools.Length; i++)
        {
            newCount += foamTools[i].foamCount;
        }

        if (oldCount > 0 && newCount == 0)
        {
            this.onCleanComplete.Invoke();
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);

        // trigger event
        m_OnToolEnd.Invoke();
    }

    protected override void OnDragToolTweenOver(UGUIDrag drag)
    {
        base.OnDragToolTweenOver(drag);

        // The shower stops when the release tween finishes, not at drag end.
        if (showerParticle)
        {
            showerParticle.Stop();
        }
    }

    public override void ResetStatus()
    {
    }

    public override void InitStatus()
    {
    }

    void OnDisable()
    {
        // Ends any drag in progress with no pointer data when the component is disabled.
        OnDragToolEnd(m_drag, null);
    }
}
