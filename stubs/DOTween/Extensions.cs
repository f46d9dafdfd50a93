// Stand-in for DOTween: the DOTween entry points and the settings and control extensions that
// chain on a tween.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() { return new Sequence(null); }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenBuilder.ColorTo(null, duration, () => getter(), c => setter(c), endValue);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, LoopType.Restart); }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween { return t.SetRelative(true); }
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.isRelative = isRelative; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Add(t, 0); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.Add(null, interval); return s; }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Play does nothing in this stub because a tween here cannot be paused and runs from the
        /// frame after it is made; in DOTween, Play also resumes a paused tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween { return t; }
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.Kill(complete); }
        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new TweenWait(t); }

        sealed class TweenWait : CustomYieldInstruction
        {
            readonly Tween tween;
            public TweenWait(Tween tween) { this.tween = tween; }
            public override bool keepWaiting { get { return tween != null && !tween.killed && !tween.complete; } }
        }
    }
}
