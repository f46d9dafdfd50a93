using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The caption bar of the stories: the caption shows on the left or right, headIcon shows who
/// speaks, the next button hides the bar and raises OnNextClick
/// (the next line's ShowText brings it back). "EVENT_SKIP_TEXT" hides it.
/// </summary>
public class BottomText : MonoBehaviour
{
    public static BottomText current;

    public event Action OnNextClick;

    public Image headIcon;
    public Text leftText;
    public Text rightText;
    public Button btnNext;

    void Awake()
    {
        current = this;
        btnNext.onClick.AddListener(() =>
        {
            HideText();
            if (OnNextClick != null)
            {
                OnNextClick();
            }
        });
        Messenger.AddListener("EVENT_SKIP_TEXT", HideText);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("EVENT_SKIP_TEXT", HideText);
    }

    public void ShowText(string text, bool isLeft)
    {
        gameObject.SetActive(true);
        leftText.gameObject.SetActive(isLeft);
        rightText.gameObject.SetActive(!isLeft);
        (isLeft ? leftText : rightText).text = text;
    }

    public void HideText()
    {
        gameObject.SetActive(false);
    }
}
