/// <summary>
/// The story page: once loading is removed it shows the summary, and the map opens when the
/// summary finishes or is skipped.
/// </summary>
public class StoryPageManager : GamePageManager
{
    public SummaryDisplayUI summary;

    protected override void OnLoadingRemoved()
    {
        summary.OnFinished += OpenMap;
        summary.Show();
        summary.OnShow();
        summary.ShowText();
    }

    public void OnClickSkip()
    {
        summary.Skip();
        OpenMap();
    }

    void OpenMap()
    {
        Loading.Create("MapPage");
    }
}
