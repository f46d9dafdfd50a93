/*
 * Builds a yes/no popup entirely in code and reports the answer once through a callback.
 * CreateAlert makes a dim full-screen panel on its own canvas at sorting order 500, with an info
 * text and Yes and No buttons, and stores the component in instance. Show must follow it to set
 * the message and the callback; without it the text stays empty and an answer reports nothing.
 * Answering clears instance, destroys the popup, and then passes true or false to the callback.
 * NewPanel and NewText are shared with IapPopUp, which builds its popup the same way.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A yes/no question over everything else; instance is the one open, if any.
/// </summary>
public class ConfirmPopUpController : MonoBehaviour
{
    public static ConfirmPopUpController instance;

    public Text txtInfo;
    Action<bool> m_OnResult;

    public static ConfirmPopUpController CreateAlert()
    {
        // The oversized panel with a raycast-targeted Image covers everything, so the dim backdrop
        // takes clicks meant for whatever is behind it.
        GameObject root = NewPanel("ConfirmPopUp", null, Vector2.zero, new Vector2(100000, 100000), new Color(0, 0, 0, 0.5f));
        root.AddComponent<Canvas>().sortingOrder = 500;
        root.transform.localScale = Vector3.one * 0.01f;
        instance = root.AddComponent<ConfirmPopUpController>();
        instance.txtInfo = NewText("Info", root.transform, "");
        instance.txtInfo.fontSize = 30;
        // The buttons capture this local copy rather than instance, because Answer sets instance
        // to null before the handlers would read it.
        ConfirmPopUpController popup = instance;
        NewPanel("Yes", root.transform, new Vector2(-150, -100), new Vector2(200, 90), Color.white).AddComponent<Button>().onClick.AddListener(() => popup.Answer(true));
        NewPanel("No", root.transform, new Vector2(150, -100), new Vector2(200, 90), Color.white).AddComponent<Button>().onClick.AddListener(() => popup.Answer(false));
        return instance;
    }

    // A UI object of that size and colour; used by the popups that are built in code.
    internal static GameObject NewPanel(string name, Transform parent, Vector2 position, Vector2 size, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        // Passing false keeps position and size in the parent's local space; a null parent makes
        // the object a scene root.
        rt.SetParent(parent, false);
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        go.AddComponent<Image>().color = color;
        return go;
    }

    internal static Text NewText(string name, Transform parent, string text)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        Text t = go.AddComponent<Text>();
        t.text = text;
        // The label takes no pointer hits, so it never blocks a click on the panel or buttons.
        t.raycastTarget = false;
        return t;
    }

    public void Show(string message, Action<bool> onResult)
    {
        txtInfo.text = message;
        m_OnResult = onResult;
    }

    void Answer(bool yes)
    {
        // Clearing instance before the callback lets the callback open a new confirm popup;
        // Destroy is deferred to the end of the frame, so m_OnResult is still usable here.
        instance = null;
        Destroy(gameObject);
        if (m_OnResult != null)
        {
            m_OnResult(yes);
        }
    }
}
