using UnityEngine.UI;

/// <summary>
/// A clickable UI graphic; the button beside it passes it to its handler.
/// </summary>
public class UIPolygon : MaskableGraphic
{
}
