// Stand-in for DOTween: the shortcut extensions that tween a Transform, RectTransform, UI Graphic,
// Text or SpriteRenderer, and the builders behind them.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.VectorTo(target, duration, () => target.position, v => target.position = v, endValue, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, snapping);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.VectorTo(target, duration, () => target.localPosition, v => target.localPosition = v, endValue, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, snapping);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenBuilder.VectorTo(target, duration, () => target.localScale, v => target.localScale = v, endValue, false);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue, false);
        }

        /// <summary>
        /// This stub reads and turns only z, and writes x and y as zero, so any x or y rotation on
        /// the transform is lost; DOTween tweens all three Euler angles. DOLocalRotate below does
        /// the same with local angles.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return TweenBuilder.RotateTo(target, duration, () => target.eulerAngles.z, z => target.eulerAngles = new Vector3(0, 0, z), endValue.z, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return TweenBuilder.RotateTo(target, duration, () => target.localEulerAngles.z, z => target.localEulerAngles = new Vector3(0, 0, z), endValue.z, mode);
        }

        // x and z move linearly; y adds numJumps arcs of height jumpPower. SetRelative on the
        // returned sequence makes endValue relative to the start.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var s = new Sequence(target);
            int jumps = Math.Max(1, numJumps);
            var jump = new Tweener(target, duration, relative =>
            {
                Vector3 a = target.position, b = s.isRelative ? a + endValue : endValue;
                return k =>
                {
                    float phase = k * jumps, f = phase - (float)Math.Floor(phase);
                    Vector3 p = k == 1 ? b : Vector3.Lerp(a, b, k);
                    p.y += jumpPower * 4 * f * (1 - f);
                    target.position = TweenBuilder.Snap(p, snapping);
                };
            });
            return s.Append(jump.SetEase(Ease.Linear));
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return TweenBuilder.ShakeTo(target, duration, () => target.localScale, v => target.localScale = v, strength, vibrato, randomness, false, fadeOut);
        }

        public static int DOKill(this Component target, bool complete = false) { return TweenManager.Kill(target, complete); }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.VectorTo(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, snapping);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, snapping);
        }

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return TweenBuilder.ShakeTo(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, strength, vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, false);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return TweenBuilder.ColorTo(target, duration, () => target.color, c => target.color = c, endValue);
        }

        // Types endValue over the starting text: the first round(k * length) characters of
        // endValue, then whatever of the starting text lies beyond them; the end is exactly
        // endValue. Rich text tags and scrambling are not treated specially.
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return new Tweener(target, duration, relative =>
            {
                string start = target.text ?? "", end = endValue ?? "";
                return k =>
                {
                    int n = (int)Math.Round(Mathf.Clamp01(k) * end.Length, MidpointRounding.AwayFromZero);
                    target.text = k == 1 ? end : end.Substring(0, n) + (start.Length > n ? start.Substring(n) : "");
                };
            });
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenBuilder.FloatTo(target, duration, () => target.color.a, a => target.color.a = a, endValue, false);
        }
    }

    // Builds a Tweener from a getter and setter: the start is read when the tween starts, the end
    // is added to it when the tween is relative, and progress k = 1 sets exactly the end.
    internal static class TweenBuilder
    {
        static Tweener Make<T>(object target, float duration, Func<T> get, Action<T> set, T end, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            return new Tweener(target, duration, relative =>
            {
                T a = get(), b = relative ? add(a, end) : end;
                return k => set(k == 1 ? b : lerp(a, b, k));
            });
        }

        internal static Tweener FloatTo(object target, float duration, Func<float> get, Action<float> set, float end, bool snapping)
        {
            return Make(target, duration, get, x => set(snapping ? (float)Math.Round(x) : x), end, (a, b, k) => a + (b - a) * k, (a, b) => a + b);
        }

        internal static Tweener VectorTo(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, bool snapping)
        {
            // Vector3.Lerp clamps k to 0..1, and so does Color.Lerp in ColorTo. Unlike in DOTween,
            // these tweens lose the overshoot of Back eases, and an Incremental loop stops at the
            // end value. FloatTo's unclamped formula keeps both.
            return Make(target, duration, get, v => set(Snap(v, snapping)), end, Vector3.Lerp, (a, b) => a + b);
        }

        internal static Tweener ColorTo(object target, float duration, Func<Color> get, Action<Color> set, Color end)
        {
            return Make(target, duration, get, set, end, Color.Lerp, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        }

        // Only z turns. Fast takes the shortest way to the end angle, FastBeyond360 goes straight
        // from the current angle to the end value, and relative or axis-add modes turn by the value.
        internal static Tweener RotateTo(object target, float duration, Func<float> get, Action<float> set, float end, RotateMode mode)
        {
            return new Tweener(target, duration, relative =>
            {
                float a = get(), b = end;
                if (relative || mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd) b = a + end;
                else if (mode == RotateMode.Fast)
                {
                    float d = (end - a) % 360;
                    b = a + (d > 180 ? d - 360 : d < -180 ? d + 360 : d);
                }
                return k => set(k == 1 ? b : a + (b - a) * k);
            });
        }

        // Moves in x and y through about vibrato points a second, each up to strength from the
        // start in a direction turned 180 +- randomness degrees from the last, shrinking towards
        // the end when fadeOut, and ends exactly at the start.
        internal static Tweener ShakeTo(object target, float duration, Func<Vector3> get, Action<Vector3> set, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            return new Tweener(target, duration, relative =>
            {
                Vector3 a = get();
                int n = Math.Max(2, (int)Math.Round(vibrato * duration));
                var points = new Vector3[n + 1];
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < n; i++)
                {
                    float r = strength * (fadeOut ? (float)(n - i) / (n - 1) : 1);
                    points[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * r;
                    angle += 180 + UnityEngine.Random.Range(-randomness, randomness);
                }
                return k =>
                {
                    float x = Mathf.Clamp01(k) * n;
                    int i = Math.Min((int)x, n - 1);
                    set(Snap(a + Vector3.Lerp(points[i], points[i + 1], x - i), snapping));
                };
            });
        }

        internal static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }
    }
}
