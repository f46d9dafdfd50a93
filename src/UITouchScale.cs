using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A touchable UI part that shrinks a little while pressed; it raises onTouchDown when pressed and
/// onTouchClick when clicked.
/// </summary>
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public UnityEvent onTouchDown = new UnityEvent();
    public UnityEvent onTouchClick = new UnityEvent();
    public float pressedScale = 0.9f;
    Vector3 m_BaseScale;

    public void OnPointerDown(PointerEventData eventData)
    {
        m_BaseScale = transform.localScale;
        transform.DOScale(m_BaseScale * pressedScale, 0.1f);
        onTouchDown.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.DOScale(m_BaseScale, 0.1f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onTouchClick.Invoke();
    }
}
