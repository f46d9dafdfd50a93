// Stand-in for DOTween: tweens, sequences, easing and the manager that the engine's frame loop
// drives. A tween starts (reads its start values) once its delay has passed, advances by each
// frame's delta time from the frame after it was made, and dies when it completes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween also has Quint, Expo, Elastic, Bounce and Flash eases, which this stub lacks.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InCirc, OutCirc, InOutCirc, InBack, OutBack, InOutBack }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, elapsed;
        internal int loops = 1, createdFrame;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, started, complete, killed;
        internal TweenCallback onComplete;
        internal Sequence owner;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            createdFrame = Time.frameCount;
            TweenManager.Add(this);
        }

        // Reads the start values; called once, when the delay has first passed.
        internal abstract void Begin();

        // Shows loop number `loop` at progress t (0..1) through that loop.
        internal abstract void Render(int loop, float t);

        internal bool Backward(int loop) { return loopType == LoopType.Yoyo && loop % 2 == 1; }

        // Shows the tween `time` seconds after it began (its delay included); returns whether it
        // has reached its end.
        internal bool Goto(float time)
        {
            if (time < delay)
            {
                if (started) Render(0, 0);
                return false;
            }
            if (!started) { started = true; Begin(); }
            float p = time - delay;
            if (duration <= 0 || loops >= 0 && p + 1e-4f >= duration * loops)
            {
                Render(Math.Max(loops, 1) - 1, 1);
                return true;
            }
            int loop = (int)(p / duration);
            Render(loop, Mathf.Clamp01((p - loop * duration) / duration));
            return false;
        }

        internal void Kill(bool complete)
        {
            if (killed || owner != null) return;
            killed = true;
            TweenManager.Remove(this);
            if (!complete) return;
            if (!started) { started = true; Begin(); }
            // An endless tween ends the loop it is in.
            int loop = loops >= 0 ? Math.Max(loops, 1) - 1 : duration > 0 ? Math.Max(0, (int)((elapsed - delay) / duration)) : 0;
            Render(loop, 1);
            this.complete = true;
            if (loops >= 0) TweenManager.Fire(onComplete);
        }
    }

    // A tween of one value: `setup` reads the start value (given whether the end is relative) and
    // returns what shows the value at eased progress k (k = 1 is exactly the end).
    public class Tweener : Tween
    {
        readonly Func<bool, Action<float>> setup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<bool, Action<float>> setup) : base(target, duration)
        {
            this.setup = setup;
        }

        internal override void Begin() { apply = setup(isRelative); }

        internal override void Render(int loop, float t)
        {
            float k = Easing.Evaluate(ease, Backward(loop) ? 1 - t : t);
            apply(loopType == LoopType.Incremental ? k + loop : k);
        }
    }

    // Tweens played one after another, on a linear timeline (the sequence's own ease is ignored).
    public sealed class Sequence : Tween
    {
        readonly List<Tween> tweens = new List<Tween>();
        readonly List<float> starts = new List<float>();
        int pass = -1;

        internal Sequence(object target) : base(target, 0) { }

        // Appends a tween (or, when t is null, an interval).
        internal void Add(Tween t, float interval)
        {
            if (t == null) { duration += interval; return; }
            TweenManager.Remove(t);
            t.owner = this;
            if (t.loops < 0) t.loops = 1;
            tweens.Add(t);
            starts.Add(duration);
            duration += t.delay + t.duration * t.loops;
        }

        internal override void Begin() { }

        internal override void Render(int loop, float t)
        {
            if (loop != pass)
            {
                // Finish the pass that ended (firing its callbacks), then rewind for a forward one.
                if (pass >= 0 && !Backward(pass)) Drive(duration);
                if (!Backward(loop))
                {
                    for (int i = tweens.Count - 1; i >= 0; i--)
                        if (tweens[i].started) tweens[i].Goto(0);
                    foreach (Tween c in tweens) c.complete = false;
                }
                pass = loop;
            }
            if (!Backward(loop)) { Drive(t * duration); return; }
            for (int i = tweens.Count - 1; i >= 0; i--)
                if (tweens[i].started && !TweenManager.Dead(tweens[i])) tweens[i].Goto(Math.Max(0, (1 - t) * duration - starts[i]));
        }

        void Drive(float time)
        {
            for (int i = 0; i < tweens.Count; i++)
            {
                Tween c = tweens[i];
                if (c.complete || time < starts[i] || TweenManager.Dead(c)) continue;
                if (!c.Goto(time - starts[i])) continue;
                c.complete = true;
                TweenManager.Fire(c.onComplete);
            }
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.onFrame += Update;
            Engine.onReset += Reset;
        }

        internal static void Add(Tween t) { tweens.Add(t); }
        internal static void Remove(Tween t) { tweens.Remove(t); }
        internal static bool Dead(Tween t) { return t.target is UnityEngine.Object o && o == null; }

        internal static void Fire(TweenCallback callback)
        {
            try { callback?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (!t.killed && ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        static void Update(float dt)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || t.owner != null || t.createdFrame >= Time.frameCount) continue;
                try
                {
                    if (Dead(t)) { t.Kill(false); continue; }
                    t.elapsed += dt;
                    if (!t.Goto(t.elapsed)) continue;
                    t.Kill(false);
                    t.complete = true;
                    if (t.loops >= 0) Fire(t.onComplete);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill(false);
                }
            }
        }

        static void Reset()
        {
            foreach (Tween t in tweens) t.killed = true;
            tweens.Clear();
        }
    }

    // Robert Penner's easing equations on t in 0..1.
    internal static class Easing
    {
        const double S = 1.70158;

        internal static float Evaluate(Ease ease, float time)
        {
            if (time <= 0) return 0;
            if (time >= 1) return 1;
            double t = time, u = t - 1, h = t * 2;
            switch (ease)
            {
                case Ease.Linear: return time;
                case Ease.InSine: return (float)(1 - Math.Cos(t * Math.PI / 2));
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
                case Ease.InQuad: return (float)(t * t);
                case Ease.InOutQuad: return (float)(h < 1 ? 0.5 * h * h : -0.5 * ((h - 1) * (h - 3) - 1));
                case Ease.InCubic: return (float)(t * t * t);
                case Ease.OutCubic: return (float)(u * u * u + 1);
                case Ease.InOutCubic: return (float)(h < 1 ? 0.5 * h * h * h : 0.5 * ((h - 2) * (h - 2) * (h - 2) + 2));
                case Ease.InQuart: return (float)(t * t * t * t);
                case Ease.OutQuart: return (float)(1 - u * u * u * u);
                case Ease.InOutQuart: return (float)(h < 1 ? 0.5 * h * h * h * h : -0.5 * ((h - 2) * (h - 2) * (h - 2) * (h - 2) - 2));
                case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - t * t));
                case Ease.OutCirc: return (float)Math.Sqrt(1 - u * u);
                case Ease.InOutCirc: return (float)(h < 1 ? -0.5 * (Math.Sqrt(1 - h * h) - 1) : 0.5 * (Math.Sqrt(1 - (h - 2) * (h - 2)) + 1));
                case Ease.InBack: return (float)(t * t * ((S + 1) * t - S));
                case Ease.OutBack: return (float)(u * u * ((S + 1) * u + S) + 1);
                case Ease.InOutBack:
                    const double s = S * 1.525;
                    return (float)(h < 1 ? 0.5 * (h * h * ((s + 1) * h - s)) : 0.5 * ((h - 2) * (h - 2) * ((s + 1) * (h - 2) + s) + 2));
                default: return (float)(-t * (t - 2));
            }
        }
    }
}
