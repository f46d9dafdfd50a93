/*
 * Keeps a bottle's slots showing one display index, in edit mode too. When displayIndex changes,
 * Update renames the object and passes the index to each slot's DisplayGameObjects or, if there is
 * none, its Bone2D.Slot.
 */
using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class MagicBottle : MonoBehaviour
{

    public int displayIndex = 0;
    int _diplayIndex = 0;

    public Transform[] slots;

    void Start()
    {

    }

    public bool startChange;

    void Update()
    {
        // Only a change of displayIndex acts. It renames the bottle and sets every slot to that
        // index.
        if (_diplayIndex != displayIndex)
        {
            _diplayIndex = displayIndex;
            // The name is 1-based, e.g. index 2 gives MagicBottle3.
            name = "MagicBottle" + (displayIndex + 1);
            ChangeSlotsDisplay(displayIndex);
        }
    }

    void ChangeSlotsDisplay(int index)
    {
        foreach (Transform slot in slots)
        {
            DisplayGameObjects dispaly = slot.GetComponent<DisplayGameObjects>();
            if (dispaly != null)
            {
                dispaly.displayIndex = index;
            }
            else
            {
                slot.GetComponent<Bone2D.Slot>().displayIndex = index;
            }
        }
    }
}
