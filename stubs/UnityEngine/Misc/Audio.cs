// Stand-in for UnityEngine's audio module (AudioSource, AudioListener, AudioClip) and UnityEngine.Audio (AudioMixer,
// AudioMixerGroup), written for the .NET build: nothing is heard; play state follows the clip length in unscaled time.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
        // Seconds; settable by the stand-in (data or builders give the real length), 1 second by default.
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public int samples => (int)(length * frequency);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float playStart, pauseStart, oneShotEnd = float.NegativeInfinity;

        public AudioSource() { }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float panStereo { get; set; }
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        static float Now => Time.unscaledTime;
        /// <summary>
        /// Elapsed ignores pitch, so a clip counts as playing for its length in seconds at any
        /// pitch, where Unity plays it faster or slower.
        /// </summary>
        float Elapsed => (paused ? pauseStart : Now) - playStart;

        // Playing from Play until Stop, or until the clip's length has passed (a looping source plays on).
        public bool isPlaying
        {
            get
            {
                if (Now < oneShotEnd) return true;
                if (!playing || paused || !clip) return false;
                if (!loop && Elapsed >= clip.length) playing = false;
                return playing;
            }
        }
        public float time
        {
            get
            {
                if (!playing || !clip) return 0f;
                float e = Mathf.Max(0f, Elapsed);
                return loop && clip.length > 0f ? e % clip.length : Mathf.Min(e, clip.length);
            }
            set { float at = paused ? pauseStart : Now; playStart = at - value; }
        }

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay)
        {
            if (!clip) { playing = false; return; }
            playing = true; paused = false;
            playStart = Now + Mathf.Max(0f, delay);
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip) oneShotEnd = Mathf.Max(oneShotEnd, Now + clip.length);
        }
        public void Stop() { playing = false; paused = false; oneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (playing && !paused) { paused = true; pauseStart = Now; } }
        public void UnPause() { if (paused) { paused = false; playStart += Now - pauseStart; } }
    }

    public sealed class AudioListener : Behaviour
    {
        public AudioListener() { }
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        internal static new void ResetState() { volume = 1f; pause = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        protected AudioMixer() { }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Every exposed parameter is known; one never set reads 0 (0 dB for a volume).
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { parameters.TryGetValue(name, out value); return true; }
        public bool ClearFloat(string name) => parameters.Remove(name);
    }

    public class AudioMixerGroup : Object
    {
        protected AudioMixerGroup() { }
        public AudioMixer audioMixer { get; set; }
    }
}
