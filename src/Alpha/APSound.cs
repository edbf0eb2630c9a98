using System.Collections.Generic;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Sounds by name, their clips loaded from Resources. The music and effect switches are kept in
    /// PlayerPrefs (on by default); sounds play only while EnableSFX is on.
    /// </summary>
    public static class APSound
    {
        const string BGMKey = "APSound.EnableBGM";
        const string SFXKey = "APSound.EnableSFX";

        private static GameObject holder;
        private static Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

        public static bool EnableBGM
        {
            get { return PlayerPrefs.GetInt(BGMKey, 1) == 1; }
            set { PlayerPrefs.SetInt(BGMKey, value ? 1 : 0); }
        }

        public static bool EnableSFX
        {
            get { return PlayerPrefs.GetInt(SFXKey, 1) == 1; }
            set { PlayerPrefs.SetInt(SFXKey, value ? 1 : 0); }
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        public static void Play(string name)
        {
            Play(name, false, 1f, true);
        }

        public static void Play(string name, bool loop)
        {
            Play(name, loop, 1f, true);
        }

        public static void Play(string name, float volume, bool loop)
        {
            Play(name, loop, volume, true);
        }

        public static void Play(float volume, string name, bool overlap)
        {
            Play(name, false, volume, overlap);
        }

        /// <summary>
        /// Without overlap the sound is skipped while the same one still plays, so a burst of ball
        /// hits gives one sound. Each name has its own source, which Stop(name) silences.
        /// </summary>
        public static void Play(string name, bool loop, float volume, bool overlap)
        {
            if (!EnableSFX)
                return;

            AudioSource source = GetSource(name);
            if (!overlap && source.isPlaying)
                return;

            AudioClip clip = Resources.Load<AudioClip>(name);
            if (loop)
            {
                source.clip = clip;
                source.loop = true;
                source.volume = volume;
                source.Play();
            }
            else
            {
                source.PlayOneShot(clip, volume);
            }
        }

        public static void Stop(string name)
        {
            AudioSource source;
            if (holder != null && sources.TryGetValue(name, out source))
            {
                source.Stop();
            }
        }

        static AudioSource GetSource(string name)
        {
            // The holder lives across scenes; if it was destroyed its sources went with it.
            if (holder == null)
            {
                holder = new GameObject("APSound");
                Object.DontDestroyOnLoad(holder);
                sources.Clear();
            }
            AudioSource source;
            if (!sources.TryGetValue(name, out source))
            {
                source = holder.AddComponent<AudioSource>();
                sources[name] = source;
            }
            return source;
        }
    }
}
