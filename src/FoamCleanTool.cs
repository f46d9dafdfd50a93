/*
 * Clears foam from a set of FoamTool instances and reports cleaning progress. It keeps a
 * high-water total of foam across all tools and removes foam near the trigger point on each drag
 * step. It then broadcasts the removed fraction under this object's name and raises
 * onCleanComplete when the last foam goes. Drag begin plays the shower and deselects any current
 * FoamTool; the shower stops when the release tween ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class FoamCleanTool : BaseTool
{
    [Space]
    [Header("Foam Clean Tool")]
    public ParticleSystem showerParticle;

    public FoamTool[] foamTools;
    public UnityEngine.Events.UnityEvent onCleanComplete;

    /// <summary>
    /// Largest combined foam count seen so far, used as the denominator of the progress fraction.
    /// </summary>
    private int _totalFoamCount = 0;


    protected virtual void Start()
    {
        base.Start();

        // The total is taken at start; OnDragTool raises it when more foam has been added since.
        for (int i = 0; i < foamTools.Length; i++)
        {
            this._totalFoamCount += foamTools[i].foamCount;
        }
    }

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

        int oldCount = 0;
        for (int i = 0; i < foamTools.Length; i++)
        {
            oldCount += foamTools[i].foamCount;
        }
        // Raising the total keeps the fraction within 0 to 1 when foam was added after Start; e.g.
        // a total of 20 with 30 present now becomes 30.
        if (oldCount > this._totalFoamCount)
        {
            this._totalFoamCount = oldCount;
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

        // Fraction removed, e.g. total 40 and 10 left gives (40-10)/40 = 0.75. With no foam at
        // all the division gives NaN.
        float posOffest = (float)(this._totalFoamCount - newCount) / this._totalFoamCount;
        // Sent on every drag step, even when nothing was removed, keyed by this object's name.
        Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", base.name, posOffest);

        // Fires only on the step that removes the last foam, not on later steps with none left.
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
        OnDragToolEnd(m_drag, null);
    }
}
