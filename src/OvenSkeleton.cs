/*
 * Plays the oven's door and work animations on the Armature of the same object, which is fetched
 * in Start while a click listener is added to the button.
 */
using UnityEngine;
using Bone2D;

public class OvenSkeleton : MonoBehaviour 
{
    public UITouchScale button;

    Armature _ovenArmature;

    void Start()
    {
        button.onTouchClick.AddListener(OnButtonClick);
        _ovenArmature = this.GetComponent<Armature>();
    }

    void OnButtonClick()
    {
    }

    public void OpenDoor()
    {
        _ovenArmature.animator.Play("open_door");
    }

    public void CloseDoor()
    {
        _ovenArmature.animator.Play("close_door");
    }

    public void StartWork()
    {
        _ovenArmature.animator.Play("work");
    }
}
