using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class LogoController : MonoBehaviour, IPointerClickHandler
{
    float m_sc;

    void Start()
    {
        m_sc = 1;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A disabled component receives no pointer clicks, so squashes cannot overlap until
        // OnComplete re-enables it.
        enabled = false;
        AudioManager.Instance.PlayMusic("Home/femalelogo0011", 1, false, true);
        Sequence seq = DOTween.Sequence();
        // With m_sc at 1 the scale goes to (1.05,0.95), then (0.95,1.05), then back to (1,1), 0.5
        // seconds in all.
        seq.Append(transform.DOScale(new Vector3(m_sc+0.05f,m_sc-0.05f,1f), 0.15f));
        seq.Append(transform.DOScale(new Vector3(m_sc - 0.05f, m_sc + 0.05f, 1f), 0.2f));
        seq.Append(transform.DOScale(new Vector3(m_sc, m_sc, 1f), 0.15f));
        seq.Play();
        seq.OnComplete(delegate { 
            enabled = true;
        });
        AudioManager.Instance.PlaySoundEffect("Home/logohit", 1, 0);
    }
}
