// Stand-in for the painting library (a renderer): RenderTexturePainter keeps the strokes it is
// asked to paint as state instead of painting a texture; ScribbleCheckData is its check-point data.
using System.Collections.Generic;
using UnityEngine;

public class RenderTexturePainter : MonoBehaviour
{
    public enum PaintType { Scribble, DrawLine, DrawColorfulLine, None }

    public class Stroke
    {
        public PaintType type;
        public Color color;
        public readonly List<Vector3> points = new List<Vector3>();
    }

    public PaintType paintType = PaintType.Scribble;
    public Color penColor = Color.white;
    public readonly List<Stroke> strokes = new List<Stroke>();
    Stroke m_Current;

    public bool isInited { get; private set; }
    public Material canvasMat { get; private set; }

    // Like the library, a painter that starts active makes its canvas at once.
    void Start()
    {
        if (!isInited) Init();
    }

    public void Init()
    {
        canvasMat = new Material(Shader.Find("Painter/Canvas"));
        canvasMat.mainTexture = new Texture2D(Screen.width, Screen.height);
        isInited = true;
    }

    public void Drawing(Vector3 screenPos, Camera camera = null, bool drawOutside = false)
    {
        if (m_Current == null) strokes.Add(m_Current = new Stroke { type = paintType, color = penColor });
        m_Current.points.Add(screenPos);
    }

    public void EndDraw() { m_Current = null; }

    public void ClearCanvas()
    {
        strokes.Clear();
        m_Current = null;
    }
}

public class ScribbleCheckData : ScriptableObject
{
    public List<Vector2> checkPoints = new List<Vector2>();
    public Vector2 gridSize;
}
