using UnityEngine;

/// <summary>
/// Runs in the editor too, so the renaming below works without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class MagicBottles : MonoBehaviour
{
    public bool updateNames;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Setting the flag renumbers each child's displayIndex by sibling order once, then clears
        // the flag.
        if (updateNames) 
        {
            updateNames = false;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform bottle = transform.GetChild(i);
                bottle.GetComponent<MagicBottle>().displayIndex = i;
            }
        }
    }
}
