// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Audio plays in time with the loop; nothing is heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, int samples, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.frequency = frequency;
        }

        public int samples { get; }
        public int frequency { get; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        private readonly List<(AudioClip clip, float volumeScale, float pitch)> oneShots = new List<(AudioClip, float, float)>();
        private AudioClip current;
        private float volumeValue = 1f;
        private float position;
        private bool playing;

        // Setting another clip stops the old one, as in Unity.
        public AudioClip clip
        {
            get => current;
            set { if (current == value) return; current = value; playing = false; position = 0f; }
        }

        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public bool isPlaying => playing;

        public float time
        {
            get => position;
            set => position = current == null ? 0f : Mathf.Clamp(value, 0f, current.length);
        }

        // Plays from the current time: 0 after Stop, or where the caller set it.
        public void Play() { if (current != null) playing = true; }

        public void Stop() { playing = false; position = 0f; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) oneShots.Add((clip, volumeScale, pitch));
        }

        // Host side: every one-shot played so far, with its volume scale and the source's pitch then.
        public IReadOnlyList<(AudioClip clip, float volumeScale, float pitch)> OneShots => oneShots;

        // The engine advances every active source once a frame; audio runs in real time, so
        // Time.timeScale does not slow it.
        internal static void StepAll(float unscaledDeltaTime)
        {
            foreach (AudioSource s in Engine.Find(typeof(AudioSource), FindObjectsInactive.Exclude).Cast<AudioSource>().ToList())
                s.Step(unscaledDeltaTime);
        }

        private void Step(float dt)
        {
            if (!playing || current == null) return;
            float length = current.length;
            position += dt * pitch;
            if (position < length && position >= 0f) return;
            if (loop && length > 0f) position = Mathf.Repeat(position, length);
            else Stop();
        }
    }

    public sealed class AudioListener : Behaviour { }
}
