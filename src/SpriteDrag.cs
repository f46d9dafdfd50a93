using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a sprite that has a collider with the pointer, in world space. With isDragOriginPoint the
/// sprite's origin follows the pointer plus dragOffset; dragOffsetZ lifts it while dragged. With
/// dragCheckUGUI a press over UI does not start a drag.
/// </summary>
public class SpriteDrag : MonoBehaviour
{
    public bool dragCheckUGUI = true;
    public Vector2 dragOffset;
    public float dragOffsetZ;
    public bool isDragOriginPoint;
    public SpriteRenderer spriteRender;

    public event Action<SpriteDrag> OnDragAction;
    public event Action<SpriteDrag> OnEndDragAction;

    static SpriteDrag s_Dragging;
    Vector3 m_Offset;
    float m_Z;

    void Update()
    {
        if (spriteRender == null)
        {
            spriteRender = GetComponent<SpriteRenderer>();
        }
        Vector3 pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (Input.GetMouseButtonDown(0) && s_Dragging == null && Touched(pointer))
        {
            s_Dragging = this;
            m_Z = transform.position.z;
            m_Offset = isDragOriginPoint ? (Vector3)dragOffset : transform.position - pointer;
        }
        if (s_Dragging != this)
        {
            return;
        }
        if (Input.GetMouseButton(0))
        {
            transform.position = new Vector3(pointer.x + m_Offset.x, pointer.y + m_Offset.y, m_Z + dragOffsetZ);
            if (OnDragAction != null)
            {
                OnDragAction(this);
            }
        }
        else
        {
            s_Dragging = null;
            transform.position = new Vector3(transform.position.x, transform.position.y, m_Z);
            if (OnEndDragAction != null)
            {
                OnEndDragAction(this);
            }
        }
    }

    bool Touched(Vector3 pointer)
    {
        if (dragCheckUGUI && EventSystem.current.IsPointerOverGameObject())
        {
            return false;
        }
        Collider2D own = GetComponent<Collider2D>();
        return own != null && Array.IndexOf(Physics2D.OverlapPointAll(pointer, ~0), own) >= 0;
    }
}
