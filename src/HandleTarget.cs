/*
 * Owns an arrow object that ShowArrow and HideArrow switch on and off; disabling this component
 * destroys the arrow.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HandleTarget : MonoBehaviour
{
    public GameObject arrow;
    private void Start()
    {
        
    }

    private void ShowArrow()
    {
        arrow.SetActive(true);
    }

    private void HideArrow()
    {
        arrow.SetActive(false);
    }

    private void OnDisable()
    {
        Destroy(arrow);
    }

    private void Update()
    {
    }
}
