// Stand-in for the Unity engine: Animator, AudioSource and AudioClip. Nothing is animated or
// heard: an Animator keeps the state played and the parameters set, an AudioSource its clip,
// volume and whether it plays. An animation's events (the messages a clip sends as it plays)
// are part of the clip, which is not here, so none are sent.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        float mVolume = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get { return mVolume; } set { mVolume = Mathf.Clamp01(value); } }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state;

        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return isActiveAndEnabled; } }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { state = stateName; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetTrigger(string name) { triggers.Add(name); }
    }
}
