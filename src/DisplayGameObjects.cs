using UnityEngine;

/// <summary>
/// Shows one of its children: the one at displayIndex, none for -1.
/// </summary>
public class DisplayGameObjects : MonoBehaviour
{
    [SerializeField] int m_DisplayIndex;

    public int displayIndex
    {
        get { return m_DisplayIndex; }
        set
        {
            m_DisplayIndex = value;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i == value);
            }
        }
    }

    public static int GetIndexInParent(GameObject go)
    {
        return go.transform.GetSiblingIndex();
    }
}
