using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Gates a tool's touch input and shows a done badge once the tool is marked complete. With a
/// UGUIDrag it checks each drag through DragValidCheck; otherwise it listens to UITouchScale
/// touch-down. Disabled or completed tools shake instead of responding, and click tools fire
/// OnClickToolClick with a scale pulse instead of dragging.
/// </summary>
public class UIToolCompleteCheck : MonoBehaviour
{
    private UGUIDrag _drag;
    private bool _isComplete = false;
    public bool touchEnable = true;
    public bool touchEnableAnimation = true;
    public bool clickTool = false;
    public UnityEngine.Events.UnityEvent OnClickToolClick = new UnityEngine.Events.UnityEvent();
    public Image doneImage;
    public bool Complete
    {
        get
        {
            return _isComplete;
        }
    }
    private Vector3 _baseScale;
    /// <summary>
    /// Starts at 0.2 so the first click already passes the 0.01 s threshold in OnClick.
    /// </summary>
    private float _clickDeltaTime = 0.2f;
    // Use this for initialization
    void Start()
    {
        _drag = GetComponent<UGUIDrag>();
        if (_drag != null)
            _drag.DragValidCheckEvent += new UGUIDrag.DragValidCheck(DragValidCheck);
        else
        {
            var uiScale = GetComponent<UITouchScale>();
            if (uiScale != null)
            {
                uiScale.onTouchDown.AddListener(OnTouch);
            }
        }
        doneImage.gameObject.SetActive(false);
        // The badge starts hidden at zero scale so OnComplete can pop it up.
        doneImage.GetComponent<RectTransform>().localScale = Vector3.zero;
        _baseScale = transform.localScale;
    }

    /// <summary>
    /// Returns whether the drag may start. A click tool handles the press as a click and returns
    /// false so nothing drags. With touchEnableAnimation off, no shake or click happens and
    /// touchEnable alone decides.
    /// </summary>
    private bool DragValidCheck(PointerEventData data)
    {
        if (touchEnableAnimation)
        {
            if (!touchEnable)
                ShakeAnimation();
            else if (clickTool)
            {
                OnClick();
                return false;
            }
        }
        return touchEnable;
    }

    void ShakeAnimation()
    {
        var rectTrans = transform.GetComponent<RectTransform>();
        rectTrans.DOShakeAnchorPos(0.5f, 10, 20, 40, false);
    }

    void OnClick()
    {
        // Each call adds one frame's deltaTime; once the total exceeds 0.01 s the event fires and
        // the total resets to 0.
        _clickDeltaTime += Time.deltaTime;
        if (_clickDeltaTime > 0.01f)
        {
            OnClickToolClick.Invoke();
            _clickDeltaTime = 0;
            TouchScale();
        }
    }

    void TouchScale()
    {
        var duration = 0.4f;
        var deltaScale = 0.2f;

        // Pulses to 120% of the scale captured in Start and back, 0.2 s each way.
        Sequence s = DOTween.Sequence();
        s.Append(transform.DOScale(_baseScale * (1 + deltaScale), duration / 2));
        s.Append(transform.DOScale(_baseScale, duration / 2));
        s.Play();
    }

    public void SetTouchEnable(bool enable)
    {
        touchEnable = enable;
        // Also toggles the UGUIDrag so dragging follows touchEnable.
        if (_drag != null)
            _drag.canDrag = enable;
    }

    public void SetComplete()
    {
        OnComplete();
    }

    private void OnComplete()
    {
        // Marks the tool done, blocks further touches, and pops the badge to full scale after a
        // 0.5 s delay.
        _isComplete = true;
        touchEnable = false;
        doneImage.gameObject.SetActive(true);
        var imgRect = doneImage.GetComponent<RectTransform>();
        imgRect.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(0.5f);
    }
    
    public void OnTouch()
    {
        if (_isComplete || !touchEnable)
            ShakeAnimation();
    }
}
