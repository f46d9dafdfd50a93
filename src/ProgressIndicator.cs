using UnityEngine;

/// <summary>
/// Shows how far the named tool or popup has got: fill is scaled across from 0 to 1.
/// "event_show_progress_indicator" shows it at 0, "event_set_progress_indicator_progress" sets it.
/// </summary>
public class ProgressIndicator : MonoBehaviour
{
    public RectTransform fill;
    string m_Target;

    void Awake()
    {
        Messenger.AddListener<string>("event_show_progress_indicator", Show);
        Messenger.AddListener<string, float>("event_set_progress_indicator_progress", SetProgress);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<string>("event_show_progress_indicator", Show);
        Messenger.RemoveListener<string, float>("event_set_progress_indicator_progress", SetProgress);
    }

    void Show(string target)
    {
        m_Target = target;
        gameObject.SetActive(true);
        SetFill(0);
    }

    void SetProgress(string target, float progress)
    {
        if (m_Target != target)
        {
            Show(target);
        }
        SetFill(Mathf.Clamp01(progress));
    }

    void SetFill(float value)
    {
        fill.localScale = new Vector3(value, 1, 1);
    }
}
