// Stand-in for the Spine runtime (spine-csharp and spine-unity, a renderer): a SkeletonAnimation
// plays named animations of set durations on tracks and raises Complete when one's time is up.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string name;
        public float duration;
    }

    public class TrackEntry
    {
        public Animation animation;
        public bool loop;
        public float delay, time;
        public event AnimationState.TrackEntryDelegate Complete;
        internal void RaiseComplete() { Complete?.Invoke(this); }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        readonly Dictionary<int, List<TrackEntry>> tracks = new Dictionary<int, List<TrackEntry>>();
        readonly Spine.Unity.SkeletonAnimation skeleton;

        internal AnimationState(Spine.Unity.SkeletonAnimation skeleton) { this.skeleton = skeleton; }

        List<TrackEntry> Track(int index)
        {
            if (!tracks.TryGetValue(index, out List<TrackEntry> t)) tracks[index] = t = new List<TrackEntry>();
            return t;
        }

        TrackEntry Entry(string name, bool loop, float delay)
        {
            // A name missing from durations plays here as a one-second animation, while the Spine
            // runtime throws when the skeleton has no animation by that name.
            var anim = new Animation { name = name, duration = skeleton.durations.TryGetValue(name, out float d) ? d : 1f };
            return new TrackEntry { animation = anim, loop = loop, delay = delay };
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            List<TrackEntry> t = Track(trackIndex);
            t.Clear();
            t.Add(Entry(animationName, loop, 0));
            return t[0];
        }

        // Queued after the current entry: it starts delay seconds after that one started, or when
        // it completes if delay is not positive.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry e = Entry(animationName, loop, delay);
            Track(trackIndex).Add(e);
            return e;
        }

        public TrackEntry GetCurrent(int trackIndex) { return Track(trackIndex).Count > 0 ? tracks[trackIndex][0] : null; }

        internal void Update(float dt)
        {
            foreach (List<TrackEntry> t in tracks.Values)
            {
                if (t.Count == 0) continue;
                TrackEntry e = t[0];
                float before = e.time;
                e.time += dt;
                float d = e.animation.duration;
                if (d > 0 && (e.loop ? (int)(e.time / d) > (int)(before / d) : before < d && e.time >= d)) e.RaiseComplete();
                // Here a queued entry with a delay of zero or less waits for the full duration of
                // the one before it. In the Spine runtime that delay is added to the previous
                // duration minus the mix time, so a negative delay starts the entry early.
                if (t.Count > 1 && e.time >= (t[1].delay > 0 ? t[1].delay : d)) t.RemoveAt(0);
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public string AnimationName;
        public bool loop;
        public float timeScale = 1f;
        public Dictionary<string, float> durations = new Dictionary<string, float>();
        public AnimationState state;

        void Awake()
        {
            state = new AnimationState(this);
            if (!string.IsNullOrEmpty(AnimationName)) state.SetAnimation(0, AnimationName, loop);
        }

        void Update() { state.Update(Time.deltaTime * timeScale); }
    }
}
