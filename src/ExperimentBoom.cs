/*
 * Checks each frame for the target to become active, then shows all of this object's children
 * once; clearing target stops later frames from repeating it.
 */
using UnityEngine;

public class ExperimentBoom : MonoBehaviour
{
    public GameObject target = null;

    private void Start()
    {
        
    }

    private void Boom()
    {
        target = null;
        for (var i = 0; i < transform.childCount; ++i)
        {
            var child = transform.GetChild(i);
            child.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        if (target != null && target.activeSelf)
            Boom();
    }
}
