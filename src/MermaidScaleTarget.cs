/*
 * Cross-fades this sprite out and the scar target's sprite in over the same time. ShowScar needs
 * Start to have cached the renderer first.
 */
using UnityEngine;
using DG.Tweening;

public class MermaidScaleTarget : HandleTarget
{
    public Transform scarTarget;
    SpriteRenderer _render;

    void Start()
    {
        _render = GetComponent<SpriteRenderer>();
    }

    public void ShowScar(float time)
    {
        _render.DOFade(0, time);
        scarTarget.GetComponent<SpriteRenderer>().DOFade(1, time);
        scarTarget.gameObject.SetActive(true);
    }
}
