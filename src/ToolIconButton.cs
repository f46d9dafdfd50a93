using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// An icon in a tool bar. Clicked while unlocked it raises onClick with its GameObject; while its
/// purchase is not owned it offers the purchase instead.
/// </summary>
public class ToolIconButton : MonoBehaviour, IPointerClickHandler
{
    [Serializable]
    public class IconClickEvent : UnityEvent<GameObject>
    {
    }

    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Free;
    public GameObject lockIcon;
    public IconClickEvent onClick = new IconClickEvent();
    bool m_Unlocked;

    void Start()
    {
        if (UnlockManager.instance.IsBought(iapShopType))
        {
            Unlock(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (m_Unlocked)
        {
            onClick.Invoke(gameObject);
        }
        else
        {
            IapPopUp.Show(iapShopType, bought =>
            {
                if (bought)
                {
                    Unlock();
                }
            });
        }
    }

    public void Unlock(bool anim = true)
    {
        m_Unlocked = true;
        if (lockIcon == null)
        {
            return;
        }
        if (anim)
        {
            lockIcon.transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() => lockIcon.SetActive(false));
        }
        else
        {
            lockIcon.SetActive(false);
        }
    }
}
