/*
 * Turns a draggable tool into a hover detector over a set of 2D colliders that are switched on
 * only while a drag is in progress. Start gathers the colliders, taking them from a container's
 * children when one is set, disables them and copies them into a private list that every later
 * method works on. The drag component reports hovered colliders to OnToolHover, which records the
 * first target hit as the current collider and raises the hover event. Callers then remove targets
 * one by one with the Remove methods, and a completion callback runs when the remaining count
 * reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CollisionTriggerTool : BaseTool
{
    [Header("Collision Trigger Tool")]
    public bool sendHoverEvtOnce = false;
    public Collider2D[] colliders = null;
    private List<Collider2D> _colliders;

    public Transform collidersContainer = null;
    public ParticleSystem dragingParticle;
    public ParticleSystem hoverParticle;

    /// <summary>
    /// Hover events raised since the last drag began or reset; with sendHoverEvtOnce set, any value
    /// above zero blocks further hovers in the same drag.
    /// </summary>
    protected int m_sendCount = 0;

    private Collider2D m_currentCollider;
    public Collider2D currentCollider { get { return m_currentCollider; } }

    /// <summary>
    /// Targets still left. Only the Remove methods lower it, and its reaching zero is what runs
    /// their completion callbacks; totalColliderCount only grows.
    /// </summary>
    [HideInInspector]
    public int targetColliderCount = 0;
    [HideInInspector]
    public int totalColliderCount = 0;

    [SerializeField]
    protected UnityEvent m_onHoverCollisions = new UnityEvent();
    public UnityEvent onHoverCollisionsEvt
    {
        get { return m_onHoverCollisions; }
    }
    [SerializeField]
    protected UnityEvent m_onHoverOutCollisions = new UnityEvent();
    public UnityEvent onHoverOutCollisionsEvt
    {
        get { return m_onHoverOutCollisions; }
    }

    protected override void Start()
    {
        base.Start();

        if (m_drag)
        {
            m_drag.sendHoverEvent = true;
            // These strings match the two hover methods below, so they must be kept in step if
            // either method is renamed.
            m_drag.onHoverMethodName = "OnToolHover";
            m_drag.onHoverOutMethodName = "OnToolHoverOut";
        }

        // A container overrides whatever was assigned to the colliders array in the inspector.
        if (collidersContainer != null)
        {
            colliders = collidersContainer.GetComponentsInChildren<Collider2D>();
        }

        if (colliders != null)
        {
            foreach (var item in colliders)
            {
                if (item)
                {
                    item.enabled = false;
                }
            }
        }

        // Both counters start at the collider count, e.g. three children give 3 and 3. Later
        // additions and removals change the list, not the colliders array.
        this.totalColliderCount = targetColliderCount = colliders.Length;
        _colliders = colliders.ToList();
    }

    protected virtual void OnToolHover(Collider2D[] hoverObjs)
    {
        if (sendHoverEvtOnce && m_sendCount > 0)
        {
            return;
        }

        if (_colliders != null && _colliders.Count > 0)
        {
            bool isHover = false;
            // Only the first hovered object that is also a target becomes the current collider;
            // with hovers [A, B] and both targets, A is kept. However many match, the event is
            // raised once per call.
            foreach (var hover in hoverObjs)
            {
                foreach (var col in _colliders)
                {
                    if (hover == col)
                    {
                        if (!isHover)
                        {
                            m_currentCollider = hover;
                        }
                        isHover = true;
                    }
                }
            }
            if (isHover)
            {
                if (hoverParticle && !hoverParticle.isPlaying)
                {
                    hoverParticle.Play();
                }
                m_sendCount++;

                // trigger event
                m_onHoverCollisions.Invoke();
            }
        }
    }

    /// <summary>
    /// Raised on every hover-out, whatever sendHoverEvtOnce and m_sendCount say.
    /// </summary>
    protected virtual void OnToolHoverOut()
    {
        // trigger event
        m_onHoverOutCollisions.Invoke();
        if (hoverParticle)
        {
            hoverParticle.Stop();
        }
    }

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolBegin(drag, eventData);

        // Colliders are enabled only for the span of a drag, so hovers are detected while dragging
        // and not while the tool is at rest.
        if (_colliders != null && _colliders.Count > 0)
        {
            if (_colliders != null)
            {
                foreach (var item in _colliders)
                {
                    if (item)
                    {
                        item.enabled = true;
                    }
                }
            }
        }

        if (dragingParticle)
        {
            dragingParticle.Play();
        }
        // trigger event
        m_OnToolStart.Invoke();
        // Clearing the count here lets a hover-once tool fire again on each new drag.
        m_sendCount = 0;
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);

        if (_colliders != null && _colliders.Count > 0)
        {
            if (_colliders != null)
            {
                foreach (var item in _colliders)
                {
                    if (item)
                    {
                        item.enabled = false;
                    }
                }
            }
        }

        if (dragingParticle)
        {
            dragingParticle.Stop();
        }
        if (hoverParticle && hoverParticle.isPlaying)
        {
            hoverParticle.Stop();
        }
        // trigger event
        m_OnToolEnd.Invoke();
    }

    public override void ResetStatus()
    {
        if (!keepStatus)
        {
            foreach (var item in _colliders)
            {
                if (item)
                {
                    item.enabled = false;
                }
            }
        }
        m_sendCount = 0;
    }

    /// <summary>
    /// Ends any drag in progress with no drag or pointer data, so colliders go off, both particles
    /// stop and the end event is raised.
    /// </summary>
    void OnDisable()
    {
        OnDragToolEnd(null, null);
    }

    public override void InitStatus()
    {
    }

    /// <summary>
    /// The new collider is enabled at the next drag begin like the others; the indicator's
    /// transform joins the base class's dragging tips.
    /// </summary>
    public void AddCollider(Collider2D col, GameObject indicator)
    {
        _colliders.Add(col);
        totalColliderCount++;
        targetColliderCount++;
        _draggingTips.Add(indicator.transform);
    }

    /// <summary>
    /// Does nothing when no target is hovered. Clearing the current collider afterwards means a
    /// second call needs a new hover first. With three targets, the callback runs on the third
    /// removal.
    /// </summary>
    public void RemoveCurrentCollider(Action completeCallBack, bool destory = true)
    {
        if (m_currentCollider != null)
        {
            _colliders.Remove(m_currentCollider);
            targetColliderCount--;
            if (destory)
            {
                Destroy(m_currentCollider.gameObject);
            }
            m_currentCollider = null;
            if (completeCallBack != null && targetColliderCount == 0)
            {
                completeCallBack();
            }
        }
    }

    /// <summary>
    /// Lowers the count on every call, whatever col is; the callback runs only when the count
    /// reaches exactly zero.
    /// </summary>
    public void RemoveTargetCollider(Collider2D col, Action completeCallBack, bool destory = true)
    {
        _colliders.Remove(col);
        targetColliderCount--;
        if (destory)
        {
            Destroy(col.gameObject);
        }
        if (completeCallBack != null && targetColliderCount == 0)
        {
            completeCallBack();
        }
    }
}
