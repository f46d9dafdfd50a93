using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Taps on 2D colliders that no UI covers: a press and release on the same collider sends
/// "OnClick" with a TouchEvent to the receiver.
/// </summary>
public class SpriteLayerInputManager : MonoBehaviour
{
    public class TouchEvent
    {
        public GameObject pointerOnObject;
    }

    public GameObject receiver;
    GameObject m_Pressed;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_Pressed = Touched();
        }
        if (Input.GetMouseButtonUp(0))
        {
            GameObject released = Touched();
            if (released != null && released == m_Pressed)
            {
                receiver.SendMessage("OnClick", new TouchEvent { pointerOnObject = released });
            }
            m_Pressed = null;
        }
    }

    static GameObject Touched()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return null;
        }
        Collider2D[] hits = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        return hits.Length > 0 ? hits[hits.Length - 1].gameObject : null;
    }
}
