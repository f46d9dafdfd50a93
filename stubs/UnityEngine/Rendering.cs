// Stand-in for the Unity engine: renderers, particles, sound and the Animator. Nothing is drawn or
// heard; each keeps the state scripts read. The Animator plays states of a set length that may go
// on to a next state through an exit-time transition.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material sharedMaterial;
        /// <summary>
        /// The getter hands back the shared material itself, while Unity's material getter makes
        /// the renderer its own copy of sharedMaterial on first access.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class MeshRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float startTime = float.NegativeInfinity;
        bool playing;

        public bool isPlaying { get { return playing && (loop || clip != null && Time.time < startTime + clip.length); } }
        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() { playing = false; }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) { return this.name == name; }
    }

    public class Animator : Behaviour
    {
        class State { public string name, next; public float length; }

        readonly List<State> states = new List<State>();
        State current, next;
        float time, transitionTime, transitionLength;
        public float speed = 1f;

        // What the editor's animator controller holds: a state, its length in seconds and the state
        // its exit-time transition goes to (none: it stays on its last frame).
        public void AddState(string name, float length, string next = null)
        {
            states.Add(new State { name = name, length = length, next = next });
        }

        State Get(string name)
        {
            State s = states.Find(x => x.name == name);
            // An unknown name adds a zero-length state here, and Play or CrossFade moves to it,
            // while Unity's Animator logs a warning that the state could not be found.
            if (s == null) states.Add(s = new State { name = name });
            return s;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            current = Get(stateName);
            next = null;
            time = normalizedTime * current.length;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f)
        {
            if (current == null) { Play(stateName); return; }
            next = Get(stateName);
            transitionTime = 0;
            transitionLength = normalizedTransitionDuration * current.length;
        }

        static float Normalized(State s, float t) { return s.length <= 0 ? 1f : t / s.length; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return current == null ? new AnimatorStateInfo() : new AnimatorStateInfo { name = current.name, length = current.length, normalizedTime = Normalized(current, time) };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return next == null ? new AnimatorStateInfo() : new AnimatorStateInfo { name = next.name, length = next.length, normalizedTime = Normalized(next, transitionTime) };
        }

        public bool IsInTransition(int layerIndex) { return next != null; }

        void Start()
        {
            if (current == null && states.Count > 0) Play(states[0].name);
        }

        void Update()
        {
            if (current == null) return;
            float dt = Time.deltaTime * speed;
            time += dt;
            if (next == null && current.next != null && time >= current.length)
            {
                next = Get(current.next);
                transitionTime = 0;
                // The exit-time transition always lasts a fixed 0.1 seconds here, while in Unity
                // each transition takes the duration set on it in the controller.
                transitionLength = 0.1f;
                return;
            }
            if (next == null) return;
            transitionTime += dt;
            if (transitionTime < transitionLength) return;
            current = next;
            time = transitionTime;
            next = null;
        }
    }
}
