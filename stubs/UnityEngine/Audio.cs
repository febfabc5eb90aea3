// Stand-in for Unity's audio: clips hold samples, sources play them by advancing timeSamples with
// their pitch and looping, and scripts' OnAudioFilterRead gets each frame's block read from the
// clip. Nothing reaches a speaker: the audio device is not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = new float[0];
        int m_Channels = 1;
        int m_Frequency = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples * channels], m_Channels = channels, m_Frequency = frequency };
        }

        public int samples { get { return data.Length / m_Channels; } }
        public int frequency { get { return m_Frequency; } }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * m_Channels, Math.Min(data.Length, this.data.Length - offsetSamples * m_Channels));
            return true;
        }

        /// <summary>The first channel's sample at a position; 0 outside the clip.</summary>
        internal float Sample(int position)
        {
            if (position < 0 || position >= samples) return 0f;
            return data[position * m_Channels];
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Samples handed to OnAudioFilterRead each frame: 1024 stereo frames.</summary>
        const int BlockLength = 2048;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public int priority = 128;
        [NotCopied] bool playing;
        [NotCopied] double position;

        /// <summary>Stand-in only: the last clip given to PlayOneShot, since nothing is heard.</summary>
        [NotCopied] public AudioClip lastOneShot;

        public bool isPlaying { get { return playing; } }

        public int timeSamples
        {
            get { return (int)position; }
            set { position = value; }
        }

        public void Play() { playing = clip != null; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }

        /// <summary>Each frame: the filters read a block at timeSamples, then playback moves on.</summary>
        internal static void Step(float dt)
        {
            foreach (AudioSource source in Engine.audioSources.ToArray())
            {
                if (!source.playing || source.clip == null || !source.enabled || source.destroyed || !source.gameObject.activeInHierarchy) continue;
                source.Filter();
                source.Advance(dt);
            }
        }

        void Filter()
        {
            List<Action<float[], int>> filters = new List<Action<float[], int>>();
            foreach (Component c in gameObject.components)
                if (c is MonoBehaviour b && !b.destroyed && b.messages != null && b.messages.audioFilterRead != null)
                    filters.Add(b.messages.audioFilterRead);
            if (filters.Count == 0) return;
            float[] block = new float[BlockLength];
            for (int i = 0; i < BlockLength / 2; i++)
            {
                int at = (int)(position + i * pitch);
                if (loop && clip.samples > 0) at = (int)Mathf.Repeat(at, clip.samples);
                block[2 * i] = block[2 * i + 1] = clip.Sample(at);
            }
            foreach (Action<float[], int> filter in filters)
                Engine.Call(() => filter(block, 2));
        }

        void Advance(float dt)
        {
            position += pitch * clip.frequency * dt;
            int length = clip.samples;
            if (position >= length || position < 0)
            {
                if (loop && length > 0) position = Mathf.Repeat((float)position, length);
                else
                {
                    position = Math.Clamp(position, 0, length);
                    playing = false;
                }
            }
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        /// <summary>Stand-in only: the snapshot the mix is heading for, since nothing is mixed.</summary>
        public static AudioMixerSnapshot lastTransitioned;

        public void TransitionTo(float timeToReach) { lastTransitioned = this; }
    }
}
