using System;
using UnityEngine;

/// <summary>
/// Reveals the coloured body by a downward drag. Between OnBodyTouchBegin and release, LateUpdate
/// moves the first child and the mask rectangle down by each frame's downward mouse movement and
/// ignores upward movement. Once the mask reaches y ≤ -3 it is clamped,
/// OnMermaidNormalBodyChangeDone fires once and is cleared, and the collider is turned off.
/// </summary>
public class MermaidTouchBody : MonoBehaviour
{
    public GameObject touchParticle;
    public SpriteMask normalBodyMask; //黑白素描
    bool _touchEnable = false;
    Vector3 _previousTouchPos = Vector3.zero; // 作为差值判断
    public event Action OnMermaidNormalBodyChangeDone;

    void Start()
    {

    }

    public void setTouchEnable(bool enable)
    {
        // This only toggles the collider. Whether a drag is running is tracked separately by
        // _touchEnable.
        GetComponent<Collider2D>().enabled = enable;
    }

    public void OnBodyTouchBegin()
    {
        _touchEnable = true;
        // Stores the press position, so the first frame's delta is measured from where the touch
        // began.
        _previousTouchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Debug.Log("OnBodyTouchBegin");
        touchParticle.gameObject.SetActive(true);
    }

    public void OnBodyTouchEnd()
    {
        _touchEnable = false;
        Debug.Log("OnBodyTouchEnd");
    }

    void LateUpdate()
    {
        if (_touchEnable)
        {
            Vector3 touchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3 newMoustPos = touchPos;
            // For example, a previous y of 1.0 and a current y of 0.8 give a delta of -0.2, so
            // both the child and the mask move down 0.2.
            float y_delta = newMoustPos.y - _previousTouchPos.y;
            _previousTouchPos = newMoustPos;
            if (y_delta < 0) //鼠标往下走
            {
                Vector3 op = transform.GetChild(0).localPosition;
                op.y += y_delta;
                // 移动白色鱼体
                transform.GetChild(0).localPosition = op;

                Rect maskRect = normalBodyMask.maskSize; //通过遮罩反向渲染
                Vector3 maskPos = maskRect.position;
                maskPos.y += y_delta;
                maskRect.position = maskPos;
                normalBodyMask.maskSize = maskRect;

                if (maskPos.y <= -3)
                {
                    // 素描变肉体了
                    maskPos.y = -3.1f;
                    maskRect.position = maskPos;
                    normalBodyMask.maskSize = maskRect;
                    touchParticle.gameObject.SetActive(false);

                    if (OnMermaidNormalBodyChangeDone != null)
                    {
                        OnMermaidNormalBodyChangeDone();
                    }
                    // The handlers are cleared, so the event can fire only once even if the body
                    // is dragged again.
                    OnMermaidNormalBodyChangeDone = null;

                    setTouchEnable(false);
                }


            }

            // Releasing the mouse also ends the drag, even if OnBodyTouchEnd is never called.
            if (Input.GetMouseButtonUp(0))
            {
                _touchEnable = false;
            }
        }
    }
}
