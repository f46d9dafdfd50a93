// Stand-in for the Unity engine: Transform and RectTransform. Positions, a rotation about Z and
// scale compose down the hierarchy as a 2D affine map (plus z), so TransformPoint and
// InverseTransformPoint agree with position, eulerAngles and lossyScale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_LocalPosition;
        float m_Angle;
        Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value); } }
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        /// <summary>
        /// Only the z angle is kept: x and y are dropped on set and read back as 0, while Unity's
        /// Transform keeps a full 3D rotation.
        /// </summary>
        public Vector3 localEulerAngles { get { return new Vector3(0, 0, Wrap(m_Angle)); } set { m_Angle = value.z; } }

        public Vector3 eulerAngles
        {
            get { return new Vector3(0, 0, Wrap(m_Angle + (m_Parent != null ? m_Parent.eulerAngles.z : 0))); }
            set { m_Angle = value.z - (m_Parent != null ? m_Parent.eulerAngles.z : 0); }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_LocalScale, m_Parent.lossyScale); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }

        // Local map: x' = a*x + b*y + tx, y' = c*x + d*y + ty, z' = sz*z + tz.
        void LocalMatrix(out float a, out float b, out float c, out float d)
        {
            float r = m_Angle * Mathf.Deg2Rad, cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
            a = cos * m_LocalScale.x; b = -sin * m_LocalScale.y;
            c = sin * m_LocalScale.x; d = cos * m_LocalScale.y;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            LocalMatrix(out float a, out float b, out float c, out float d);
            var local = new Vector3(a * p.x + b * p.y + m_LocalPosition.x, c * p.x + d * p.y + m_LocalPosition.y, m_LocalScale.z * p.z + m_LocalPosition.z);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            LocalMatrix(out float a, out float b, out float c, out float d);
            float x = p.x - m_LocalPosition.x, y = p.y - m_LocalPosition.y, det = a * d - b * c;
            if (det == 0) return Vector3.zero;
            return new Vector3((d * x - b * y) / det, (a * y - c * x) / det, m_LocalScale.z == 0 ? 0 : (p.z - m_LocalPosition.z) / m_LocalScale.z);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, angles = eulerAngles, scale = lossyScale;
            if (m_Parent != null) m_Parent.children.Remove(this);
            else Engine.RemoveRoot(gameObject);
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent = p;
            if (p != null) p.children.Add(this);
            else Engine.AddRoot(gameObject);
            if (worldPositionStays)
            {
                position = pos;
                eulerAngles = angles;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !wasActive);
        }

        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
                if (t == p) return true;
            return false;
        }

        internal void AttachTo(Transform p) { m_Parent = p; p.children.Add(this); }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }

        List<Transform> Siblings { get { return m_Parent != null ? m_Parent.children : Engine.RootTransforms(); } }
        public int GetSiblingIndex() { return Siblings.IndexOf(this); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) { Engine.MoveRoot(gameObject, index); return; }
            m_Parent.children.Remove(this);
            m_Parent.children.Insert(Math.Max(0, Math.Min(index, m_Parent.children.Count)), this);
        }

        // Replaces this Transform by a RectTransform in place, as adding a UI component does.
        internal void ToRect()
        {
            if (this is RectTransform) return;
            var rt = new RectTransform { m_LocalPosition = m_LocalPosition, m_Angle = m_Angle, m_LocalScale = m_LocalScale, m_Parent = m_Parent };
            rt.children.AddRange(children);
            foreach (Transform c in children) c.m_Parent = rt;
            if (m_Parent != null) m_Parent.children[m_Parent.children.IndexOf(this)] = rt;
            gameObject.Attach(rt);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// Just the x and y of localPosition here, with no anchors or pivot; in Unity it is
        /// measured from the anchor reference point to the pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Always centred, as if the pivot were (0.5, 0.5); Unity offsets the rect by the actual
        /// pivot, so a pivot of (0, 0) gives a rect starting at (0, 0).
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }

        // The world-space box this rect covers.
        internal Rect WorldRect()
        {
            Vector3 a = TransformPoint(new Vector3(-sizeDelta.x / 2, -sizeDelta.y / 2)), b = TransformPoint(new Vector3(sizeDelta.x / 2, sizeDelta.y / 2));
            Vector3 c = TransformPoint(new Vector3(-sizeDelta.x / 2, sizeDelta.y / 2)), d = TransformPoint(new Vector3(sizeDelta.x / 2, -sizeDelta.y / 2));
            float xMin = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), yMin = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y));
            float xMax = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x)), yMax = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
    }
}
