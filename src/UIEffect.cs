using DG.Tweening;
using UnityEngine;

/// <summary>
/// A button that starts hidden and pops in when show() is called.
/// </summary>
public class UIEffect : MonoBehaviour
{
    Vector3 m_Scale;

    void Awake()
    {
        m_Scale = transform.localScale;
        transform.localScale = Vector3.zero;
    }

    public void show()
    {
        gameObject.SetActive(true);
        transform.DOScale(m_Scale, 0.4f).SetEase(Ease.OutBack);
    }
}
