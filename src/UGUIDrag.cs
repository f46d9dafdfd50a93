/*
 * Moves a UI target with the pointer through the event-system callbacks, which arrive in order:
 * press, begin drag, drag steps, end drag. A press decides once whether this touch may drag; begin
 * drag records the start position and the grab offset; each step moves the target in x and y and
 * keeps its z. Ending or being sent back moves the target to m_StartPos, either tweened or at
 * once. The return tween in m_Back is shared state: a drag that begins while it runs kills it and
 * keeps the earlier start.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags its target with the pointer. With sendHoverEvent, each drag step sends
/// onHoverMethodName with the colliders under triggerPos to this GameObject, and
/// onHoverOutMethodName when it leaves them. Released (or sent back), it returns to where the drag
/// began and then raises OnTweenOverAction.
/// </summary>
public class UGUIDrag : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum DragBackEffect
    {
        TweenPosition,
        Immediately,
    }

    /// <summary>
    /// Every subscribed check is asked, and a single false refuses the touch.
    /// </summary>
    public delegate bool DragValidCheck(PointerEventData eventData);

    public RectTransform dragTarget;
    public Transform triggerPos;
    public float triggerRadius;
    public bool sendHoverEvent;
    public string onHoverMethodName;
    public string onHoverOutMethodName;
    public DragBackEffect backEffect = DragBackEffect.TweenPosition;
    public float backDuring = 0.5f;

    public event DragValidCheck DragValidCheckEvent;
    public event Action<UGUIDrag, PointerEventData> OnPrevBeginDragAction;
    public event Action<UGUIDrag, PointerEventData> OnBeginDragAction;
    public event Action<UGUIDrag, PointerEventData> OnDragAction;
    public event Action<UGUIDrag, PointerEventData> OnEndDragAction;
    public event Action<UGUIDrag> OnTweenOverAction;

    bool m_CanDrag = true;
    bool m_Dragging;
    bool m_Refused;
    bool m_Hovering;
    /// <summary>
    /// Stays false until the first drag begins; before that BackPosition moves nothing and only
    /// raises OnTweenOverAction.
    /// </summary>
    bool m_HasStart;
    Vector3 m_StartPos;
    Vector3 m_Offset;
    Tween m_Back;

    /// <summary>
    /// Turning it off ends a drag in progress where the target stands.
    /// </summary>
    public bool canDrag
    {
        get { return m_CanDrag; }
        set
        {
            m_CanDrag = value;
            if (!value)
            {
                // Ends the drag with a null event and no return move, so OnEndDragAction handlers
                // must accept a null argument.
                EndDrag(null);
            }
        }
    }

    Transform Target
    {
        get { return dragTarget != null ? dragTarget : transform; }
    }

    static Vector3 World(Vector2 screen)
    {
        return Camera.main.ScreenToWorldPoint(screen);
    }

    /// <summary>
    /// A touch asks whether it may drag: with a check refusing, this touch does not drag.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (OnPrevBeginDragAction != null)
        {
            // This runs on every press, before the refusal is decided and whatever its result.
            OnPrevBeginDragAction(this, eventData);
        }
        m_Refused = !m_CanDrag;
        if (!m_Refused && DragValidCheckEvent != null)
        {
            // ToArray makes every check run, even after one has answered false.
            bool[] answers = DragValidCheckEvent.GetInvocationList().Select(check => ((DragValidCheck)check)(eventData)).ToArray();
            m_Refused = answers.Contains(false);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_Refused || !m_CanDrag)
        {
            return;
        }
        if (m_Back != null)
        {
            // Because m_StartPos is kept, the target still returns to where the first drag began,
            // not to the middle of the tween.
            m_Back.Kill();
            m_Back = null;
        }
        else
        {
            m_StartPos = Target.position;
            m_HasStart = true;
        }
        // The offset is taken at the press point, so the target follows all movement since the
        // press: target at (2, 0), pressed at (1, 0), pointer now at (3, 1) puts it at (4, 1).
        m_Offset = Target.position - World(eventData.pressPosition);
        m_Dragging = true;
        if (OnBeginDragAction != null)
        {
            OnBeginDragAction(this, eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_Dragging)
        {
            return;
        }
        Vector3 world = World(eventData.position) + m_Offset;
        Target.position = new Vector3(world.x, world.y, Target.position.z);
        if (OnDragAction != null)
        {
            OnDragAction(this, eventData);
        }
        // A drag handler may have turned canDrag off, which ends the drag, so the flag is checked
        // again.
        if (m_Dragging && sendHoverEvent)
        {
            SendHover();
        }
    }

    void SendHover()
    {
        Vector2 point = (triggerPos != null ? triggerPos : Target).position;
        // Colliders of the target and its children are left out; a radius of zero or less tests a
        // single point.
        Collider2D[] hits = (triggerRadius > 0 ? Physics2D.OverlapCircleAll(point, triggerRadius) : Physics2D.OverlapPointAll(point))
            .Where(c => !c.transform.IsChildOf(Target)).ToArray();
        if (hits.Length > 0)
        {
            m_Hovering = true;
            if (!string.IsNullOrEmpty(onHoverMethodName))
            {
                // No receiver on this GameObject is not an error.
                gameObject.SendMessage(onHoverMethodName, hits, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            HoverOut();
        }
    }

    void HoverOut()
    {
        // Hover-out goes out once per leaving, and only after a hover.
        if (m_Hovering && !string.IsNullOrEmpty(onHoverOutMethodName))
        {
            gameObject.SendMessage(onHoverOutMethodName, null, SendMessageOptions.DontRequireReceiver);
        }
        m_Hovering = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_Dragging)
        {
            EndDrag(eventData);
            // EndDrag runs first, so the EndDrag inside BackPosition returns at once.
            BackPosition();
        }
    }

    void EndDrag(PointerEventData eventData)
    {
        if (!m_Dragging)
        {
            return;
        }
        m_Dragging = false;
        HoverOut();
        if (OnEndDragAction != null)
        {
            OnEndDragAction(this, eventData);
        }
    }

    /// <summary>
    /// Ends a drag in progress and returns to where the drag began, at once when backDuring is 0
    /// or backEffect is Immediately.
    /// </summary>
    public void BackPosition()
    {
        EndDrag(null);
        if (m_Back != null)
        {
            m_Back.Kill();
        }
        // With backDuring 0 the target snaps back and OnTweenOverAction fires before this returns.
        if (!m_HasStart || backDuring <= 0 || backEffect == DragBackEffect.Immediately)
        {
            if (m_HasStart)
            {
                Target.position = m_StartPos;
            }
            TweenOver();
            return;
        }
        // The tween is kept so a new drag can kill it; a killed tween does not run TweenOver.
        m_Back = Target.DOMove(m_StartPos, backDuring).OnComplete(TweenOver);
    }

    void TweenOver()
    {
        // Clearing m_Back makes the next drag record a new start position.
        m_Back = null;
        if (OnTweenOverAction != null)
        {
            OnTweenOverAction(this);
        }
    }
}
