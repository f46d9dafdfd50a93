using UnityEngine;


public class OintmentDisplay : MonoBehaviour
{
    /// <summary>
    /// A Bone2D slot assigned in the Inspector. This class reads or changes nothing else.
    /// </summary>
    public Bone2D.Slot displaySlot;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
