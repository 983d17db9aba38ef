// Stand-in for Unity's audio: AudioClip, AudioSource (plays by advancing its time, no sound), AudioSettings, AudioMixer.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; }

        // An empty (silent) clip of the given length, loaded, as Unity's AudioClip.Create makes it.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.loadState = AudioDataLoadState.Loaded;
            return clip;
        }

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool _playing, _paused;
        float _delay, _time;

        public bool playOnAwake = true;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public float panStereo;
        public float spatialBlend;
        public float spread;
        public float dopplerLevel = 1f;
        public int priority = 128;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public AudioMixerGroup outputAudioMixerGroup;

        // Assigning another clip stops playback, as in Unity.
        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value != m_Clip)
                {
                    Stop();
                }
                m_Clip = value;
            }
        }

        // True from Play/PlayDelayed (delay included) until Stop or the end of a non-looping clip; false while paused or disabled.
        public bool isPlaying { get { return _playing && !_paused && isActiveAndEnabled; } }

        public float time
        {
            get { return _time; }
            set { _time = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public int timeSamples
        {
            get { return m_Clip == null ? 0 : (int)(_time * m_Clip.frequency); }
            set { time = m_Clip == null || m_Clip.frequency == 0 ? 0f : (float)value / m_Clip.frequency; }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (m_Clip == null)
            {
                return;
            }
            // Play on a source that is already playing restarts it from the start.
            if (_playing)
            {
                _time = 0f;
            }
            _playing = true;
            _paused = false;
            _delay = Mathf.Max(0f, delay);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _delay = 0f;
            _time = 0f;
        }

        // Audio runs on the audio clock: it is not slowed by Time.timeScale.
        internal override void EngineUpdate()
        {
            if (!_playing || _paused)
            {
                return;
            }
            float dt = Time.unscaledDeltaTime;
            if (_delay > 0f)
            {
                _delay -= dt;
                if (_delay > 0f)
                {
                    return;
                }
                dt = -_delay;
                _delay = 0f;
            }
            float length = m_Clip == null ? 0f : m_Clip.length;
            _time += dt * Mathf.Max(0f, pitch);
            if (_time >= length)
            {
                if (loop && length > 0f)
                {
                    _time %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public static class AudioSettings
    {
        // The audio system's clock in seconds; it runs in real time like the frame loop's unscaled time.
        public static double dspTime { get { return Time.unscaledTime; } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        // Every parameter name counts as exposed in this stand-in.
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
