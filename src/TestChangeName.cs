/*
 * Editor helper that also runs in edit mode: setting startChange makes the next Update clear the
 * flag and process every child of targetIcons once.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TestChangeName : MonoBehaviour 
{
    public RectTransform targetIcons;

    public bool startChange;

    void Start()
    {

    }

    void StartChange()
    {
        if (targetIcons == null)
        {
            return;
        }

        Transform trf;
        Image iconImg;
        Image toggleIconImg;
        // For each child, Icon becomes the first sibling, so it draws behind, and ToggleIcon takes
        // its sprite at native size with a gray tint.
        for (int i = 0; i < targetIcons.childCount; i++)
        {
            trf = targetIcons.GetChild(i);
            toggleIconImg = trf.Find("ToggleIcon").GetComponent<Image>();
            iconImg = trf.Find("Icon").GetComponent<Image>();

            iconImg.rectTransform.SetAsFirstSibling();

            toggleIconImg.sprite = iconImg.sprite;
            toggleIconImg.SetNativeSize();
            toggleIconImg.color = Color.gray;
        }

        Debug.Log("修改完成");
    }

    void Update()
    {
       if (startChange)
        {
            startChange = false;
            StartChange();
        }
    }
}
