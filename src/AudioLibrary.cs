using UnityEngine;
using UnityEngine.Audio;

namespace EldaVel
{
    /// <summary>Replaceable audio references edited through the visible definition object.</summary>
    [CreateAssetMenu(menuName = "EldaVel/Audio Library")]
    public sealed class AudioLibrary : ScriptableObject
    {
        /// <summary>Mixer group routed through the Music Volume slider.</summary>
        public AudioMixerGroup musicBus;
        /// <summary>Mixer group routed through the Sound Effects Volume slider.</summary>
        public AudioMixerGroup sfxBus;
        /// <summary>
        /// Indexed by world number; LevelDefinition.musicWorldOverride selects an entry directly,
        /// with 4 being SP1.
        /// </summary>
        [Tooltip("World 1 through World 4, then Special World 1 (SP1). Replace these clips with your compositions.")] public AudioClip[] worldMusic = new AudioClip[5];
        /// <summary>
        /// Order must match the GameSound enum, because AudioManager indexes this array by the
        /// cue's integer value.
        /// </summary>
        [Tooltip("Clips in GameSound enum order.")] public AudioClip[] effects = new AudioClip[15];
    }
}
