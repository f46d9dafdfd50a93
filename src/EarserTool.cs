/*
 * Drives one or more render-texture painters as an eraser while the tool is dragged. Each drag
 * step turns the trigger point into screen space and passes it to every initialized painter, and
 * drag end tells them to end the stroke. The dragging particle runs from drag begin until the
 * release tween is over, not just until drag end.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class EarserTool : BaseTool
{
    [Space]
    [Header("Earser Tool")]
    public RenderTexturePainter[] painterCanvas;

    public ParticleSystem dragingParticle;

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolBegin(drag, eventData);
        if (dragingParticle)
        {
            dragingParticle.Play();
        }
        // trigger event
        m_OnToolStart.Invoke();
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragTool(drag, eventData);
        // Falls back to the drag target when no separate trigger point is set; Camera.main
        // supplies the screen position.
        var triggerPos = m_drag.triggerPos != null ? m_drag.triggerPos : m_drag.dragTarget;
        foreach (var painter in painterCanvas)
        {
            if (painter.isInited)
            {
                painter.Drawing(Camera.main.WorldToScreenPoint(triggerPos.position), null, false);
            }
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);
        foreach (var painter in painterCanvas)
        {
            // Painters that are not yet initialized are skipped here, as in OnDragTool.
            if (painter.isInited)
            {
            painter.EndDraw();
            }
        }
        // trigger event
        m_OnToolEnd.Invoke();
    }

    protected override void OnDragToolTweenOver(UGUIDrag drag)
    {
        base.OnDragToolTweenOver(drag);

        if (dragingParticle)
        {
            dragingParticle.Stop();
        }
    }

    public override void ResetStatus()
    {
    }

    public override void InitStatus()
    {
    }
}
