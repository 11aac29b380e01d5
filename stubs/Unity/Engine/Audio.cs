// Stand-in for UnityEngine audio (AudioSource, AudioClip, AudioListener) and UnityEngine.Audio.AudioMixerGroup: values only, not the real Unity engine.
using System.Collections.Generic;
using UnityEngine.Audio;
namespace UnityEngine
{
    public sealed class AudioClip : Object { internal float len = 1f; public float length => len; }
    public sealed class AudioSource : Behaviour
    {
        /// <summary>
        /// This stub plays no sound; it only records each played clip and its volume scale in a
        /// list.
        /// </summary>
        internal readonly List<(AudioClip clip, float volume)> played = new(); bool playing; double started;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f; public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true; public float spatialBlend { get; set; } public int priority { get; set; } = 128;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => playing && clip && (loop || Time.unscaledNow - started < clip.length);
        public void Play() { playing = true; started = Time.unscaledNow; if (clip) played.Add((clip, 1f)); }
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip) played.Add((clip, volumeScale)); }
    }
    public sealed class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
}
namespace UnityEngine.Audio { public class AudioMixerGroup : Object { } }
