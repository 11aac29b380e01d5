/*
 * Plays looping world music and one-shot effect clips from an AudioLibrary on two child
 * AudioSources, so music and effects volumes from saved preferences can be set separately.
 * Configure supplies the save data, player and level, and must run before Start, which applies
 * volumes and picks the level's music. Effect cues given a world position are scaled down linearly
 * with distance from the player.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Independent music and effect playback with hazard audibility based on player distance.</summary>
    public sealed class AudioManager : MonoBehaviour
    {
        [Header("Clips and existing mixer groups")]
        public AudioLibrary library;
        [Header("Separate sources for independent volume control")]
        public AudioSource effectsSource, musicSource;
        [Header("Nearby hazard sounds")]
        public float hearingDistance = 16;
        public float positionalVolume = .65f;
        SaveManager saves; PlayerMotor player; LevelDefinition level;
        /// <summary>
        /// Missing library or sources are filled in here. Both sources are made non-spatial, so any
        /// distance falloff comes only from PlayCue's own scaling.
        /// </summary>
        public void Configure(SaveManager saveManager, PlayerMotor listener, LevelDefinition currentLevel)
        {
            saves = saveManager; player = listener; level = currentLevel;
            if (!library) library = Resources.Load<AudioLibrary>("EldaVelAudio");
            if (!effectsSource) effectsSource = CreateSource("Sound effects");
            if (!musicSource) musicSource = CreateSource("World music");
            effectsSource.playOnAwake = musicSource.playOnAwake = false;
            effectsSource.spatialBlend = musicSource.spatialBlend = 0;
            // Unity treats a lower priority number as more important than the default 128, so
            // music is less likely to be dropped when voices run out.
            musicSource.loop = true; musicSource.priority = 32;
            if (library) { effectsSource.outputAudioMixerGroup = library.sfxBus; musicSource.outputAudioMixerGroup = library.musicBus; }
        }
        AudioSource CreateSource(string objectName) { var go = new GameObject(objectName); go.transform.SetParent(transform, false); var source = go.AddComponent<AudioSource>(); source.playOnAwake = false; return source; }
        /// <summary>
        /// Without an override, four campaign levels share one world. For example, campaignIndex 9
        /// gives 9 / 4 = 2, and -1 gives 0 through integer truncation and the Max.
        /// </summary>
        void Start() { ApplyVolumes(); int world = level.musicWorldOverride >= 0 ? level.musicWorldOverride : Mathf.Max(0, level.campaignIndex / 4); PlayWorldMusic(world); }
        public void ApplyVolumes()
        {
            var preferences = saves.Data.preferences;
            AudioListener.volume = preferences.master;
            effectsSource.volume = preferences.sfx;
            musicSource.volume = preferences.music;
        }
        public void PlayWorldMusic(int worldIndex) { if (!library || worldIndex < 0 || worldIndex >= library.worldMusic.Length) return; musicSource.Stop(); musicSource.clip = library.worldMusic[worldIndex]; if (musicSource.clip) musicSource.Play(); }
        public void PlayCue(GameSound cue, Vector2? position = null)
        {
            int index = (int)cue;
            if (!effectsSource || !library || index < 0 || index >= library.effects.Length) return;
            AudioClip clip = library.effects[index];
            if (!clip) return;
            float multiplier = 1;
            // The falloff is linear. With hearingDistance 16 and a cue 8 units away, 1 - 8/16 =
            // .5, and .5 times .65 gives .325. At 16 units or more the value reaches 0 and the cue
            // is skipped.
            if (position.HasValue && player) multiplier = Mathf.Clamp01(1 - Vector2.Distance(position.Value, player.Position) / Mathf.Max(.01f, hearingDistance)) * positionalVolume;
            if (multiplier > 0) effectsSource.PlayOneShot(clip, multiplier);
        }
    }
}
