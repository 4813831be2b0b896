// A stand-in for the Unity engine, written for this project; not Unity's code.
// Audio plays nothing: clips have a length, sources know whether they are playing.

using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public int samples { get; private set; }

        public int frequency { get; private set; }

        public int channels { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip
            {
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
            };
            clip.name = name;
            return clip;
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    // Playing lasts from Play() until the rest of the clip (from `time`) has passed in unscaled
    // time, or Stop(); a looping source plays until stopped.
    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private double m_StartedAt;
        private float m_StartPosition;
        private float m_Time;

        // Stand-in only: every clip given to PlayOneShot, in order (null clips included), so that
        // tests can check that a sound was played.
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public float spatialBlend { get; set; }

        public bool loop { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing)
                {
                    return false;
                }
                if (loop)
                {
                    return true;
                }
                float length = clip != null ? clip.length : 0f;
                if (m_StartPosition + (Time.s_UnscaledTime - m_StartedAt) < length - 1e-6)
                {
                    return true;
                }
                m_Playing = false;
                m_Time = 0f;
                return false;
            }
        }

        public float time
        {
            get
            {
                if (!isPlaying)
                {
                    return m_Time;
                }
                float length = clip != null ? clip.length : 0f;
                float position = m_StartPosition + (float)(Time.s_UnscaledTime - m_StartedAt);
                if (loop && length > 0f)
                {
                    position %= length;
                }
                return position;
            }
            set
            {
                m_Time = value;
                if (m_Playing)
                {
                    m_StartPosition = value;
                    m_StartedAt = Time.s_UnscaledTime;
                }
            }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            m_Playing = true;
            m_StartedAt = Time.s_UnscaledTime;
            m_StartPosition = m_Time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            oneShots.Add(clip);
        }
    }
}
