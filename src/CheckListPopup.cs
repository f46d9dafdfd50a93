/// <summary>
/// The progress checklist; it has the behaviour of every popup and nothing more.
/// </summary>
public class CheckListPopup : BasePopUp
{
}
