/*
 * Base of draggable tools. In Start it subscribes to the UGUIDrag on the same object, and that
 * drag asks CheckUnlocked before letting a drag begin. Drag begin swaps in the used sprite, starts
 * a looping sound through AudioManager.PlayMusic under a remembered id, and shows the tips. Drag
 * end undoes all three. Subclasses add behavior through the virtual drag hooks and must implement
 * ResetStatus and InitStatus.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A tool dragged by the UGUIDrag beside it. While it is dragged it shows its used sprite, loops
/// its dragging sound and shows its dragging tips. A tool whose purchase is not owned is locked:
/// it refuses drags and offers the purchase until Unlock.
/// </summary>
public abstract class BaseTool : MonoBehaviour
{
    /// <summary>
    /// This holds the tool whose drag began most recently and is not cleared when the drag ends.
    /// </summary>
    public static BaseTool currentTool;

    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Free;
    public bool keepStatus;
    public Image tool_default_Image;
    public Sprite tool_used_sprite;
    public string dragingToolSoundPath;
    public AudioClip dragingToolSound;
    public List<Transform> _draggingTips = new List<Transform>();
    public UnityEvent m_OnToolStart = new UnityEvent();
    public UnityEvent m_OnToolEnd = new UnityEvent();

    protected UGUIDrag m_drag;
    protected Sprite m_tool_default_sprite;
    protected string m_dragingToolSoundId;
    bool m_Unlocked;
    Vector3 m_BaseScale;

    public UGUIDrag drager
    {
        get
        {
            // The UGUIDrag is looked up once and cached. Without one, Start subscribes nothing and
            // the tool cannot be dragged.
            if (m_drag == null)
            {
                m_drag = GetComponent<UGUIDrag>();
            }
            return m_drag;
        }
    }

    protected virtual void Start()
    {
        m_BaseScale = transform.localScale;
        // Ownership is read once here, and a purchase made later reaches this tool only through
        // Unlock.
        m_Unlocked = UnlockManager.instance.IsBought(iapShopType);
        if (tool_default_Image)
        {
            m_tool_default_sprite = tool_default_Image.sprite;
        }
        if (drager)
        {
            m_drag.DragValidCheckEvent += CheckUnlocked;
            m_drag.OnBeginDragAction += OnDragToolBegin;
            m_drag.OnDragAction += OnDragTool;
            m_drag.OnEndDragAction += OnDragToolEnd;
            m_drag.OnTweenOverAction += OnDragToolTweenOver;
        }
    }

    /// <summary>
    /// While locked, every attempt is refused and opens the purchase popup. A successful purchase
    /// unlocks the tool for the next drag, but the current one stays refused.
    /// </summary>
    bool CheckUnlocked(PointerEventData eventData)
    {
        if (!m_Unlocked)
        {
            IapPopUp.Show(iapShopType, bought =>
            {
                if (bought)
                {
                    Unlock();
                }
            });
        }
        return m_Unlocked;
    }

    public void Unlock()
    {
        m_Unlocked = true;
    }

    public void SetDragEnable(bool enable)
    {
        drager.canDrag = enable;
    }

    protected virtual void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        currentTool = this;
        if (tool_default_Image && tool_used_sprite != null)
        {
            tool_default_Image.sprite = tool_used_sprite;
        }
        // A sound path takes precedence over the clip. The id records which key was used, so
        // StopSounds stops the same music entry. Since restart is false, a sound already playing
        // under that key carries on.
        if (!string.IsNullOrEmpty(dragingToolSoundPath))
        {
            m_dragingToolSoundId = dragingToolSoundPath;
            AudioManager.Instance.PlayMusic(dragingToolSoundPath);
        }
        else if (dragingToolSound)
        {
            m_dragingToolSoundId = dragingToolSound.name;
            AudioManager.Instance.PlayMusic(m_dragingToolSoundId, dragingToolSound, 1, true, false);
        }
        foreach (Transform tip in _draggingTips)
        {
            tip.gameObject.SetActive(true);
        }
    }

    protected virtual void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
    }

    protected virtual void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        // The default sprite comes back under the same condition that swapped it out at drag
        // begin.
        if (tool_default_Image && tool_used_sprite != null)
        {
            tool_default_Image.sprite = m_tool_default_sprite;
        }
        StopSounds();
        foreach (Transform tip in _draggingTips)
        {
            // A tip destroyed since Start is skipped.
            if (tip)
            {
                tip.gameObject.SetActive(false);
            }
        }
    }

    protected virtual void OnDragToolTweenOver(UGUIDrag drag)
    {
    }

    public void StopSounds()
    {
        // The id stays empty if the tool never started a sound, so nothing is stopped.
        if (!string.IsNullOrEmpty(m_dragingToolSoundId))
        {
            AudioManager.Instance.StopMusicByPath(m_dragingToolSoundId);
        }
    }

    /// <summary>
    /// Stops the tool's own tweens and gives it back its scale.
    /// </summary>
    public void ResetAnim()
    {
        transform.DOKill();
        transform.localScale = m_BaseScale;
    }

    public abstract void ResetStatus();

    public abstract void InitStatus();
}
