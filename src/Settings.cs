/*
 * Applies and persists player settings. SettingsManager writes each change into the save's
 * preferences, clamps numeric values and saves at once, while AudioScreen and BindingCell are UI
 * pieces that feed or describe those settings. Configure must supply the GameInput before
 * ApplyStartupSettings or SaveBindings run, because that field is not serialized.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace EldaVel
{
    public sealed class SettingsManager : MonoBehaviour
    {
        [SerializeField] SaveManager saves;
        [SerializeField] AudioManager audioManager;
        GameInput input;
        public Preferences Preferences => saves.Data.preferences;
        public void Configure(SaveManager saveManager, GameInput gameInput, AudioManager audio)
        {
            saves = saveManager; input = gameInput; audioManager = audio;
        }
        public void ApplyStartupSettings()
        {
            try
            {
                // Invalid binding JSON is logged and ignored, so volume and resolution are still
                // applied.
                if (!string.IsNullOrEmpty(Preferences.bindings))
                    input.Asset.LoadBindingOverridesFromJson(Preferences.bindings);
            }
            catch { Debug.LogWarning("Ignoring invalid saved bindings."); }
            audioManager.ApplyVolumes();
            // Resolution is left alone in the editor; in a build it is floored at 480 by 270, so
            // stored zeros give 480x270.
            if (!Application.isEditor)
                Screen.SetResolution(Mathf.Max(480, Preferences.width), Mathf.Max(270, Preferences.height), Preferences.fullscreen);
        }
        public void SetCRT(bool enabled, float scanlines, float curvature, float softness, float vignette)
        {
            // Ranges: scanlines 0 to 0.5, curvature 0 to 0.15, softness 0 to 1, vignette 0 to 0.6.
            // For example, curvature 0.3 is stored as 0.15.
            Preferences.crtEnabled = enabled; Preferences.crtScanlines = Mathf.Clamp(scanlines, 0, .5f);
            Preferences.crtCurvature = Mathf.Clamp(curvature, 0, .15f); Preferences.crtSoftness = Mathf.Clamp01(softness);
            Preferences.crtVignette = Mathf.Clamp(vignette, 0, .6f); saves.Save();
        }
        public void SetMasterVolume(float value) { Preferences.master = Mathf.Clamp01(value); SaveAudio(); }
        public void SetMusicVolume(float value) { Preferences.music = Mathf.Clamp01(value); SaveAudio(); }
        public void SetSfxVolume(float value) { Preferences.sfx = Mathf.Clamp01(value); SaveAudio(); }
        /// <summary>
        /// Volumes are applied to audio first, then saved.
        /// </summary>
        void SaveAudio() { audioManager.ApplyVolumes(); saves.Save(); }
        public void SetPersonalGhost(bool visible) { Preferences.personalGhost = visible; saves.Save(); }
        public void SetDownloadedGhost(bool visible) { Preferences.downloadedGhost = visible; saves.Save(); }
        public void SetLeaderboardFriends(bool friends) { Preferences.leaderboardFriends = friends; saves.Save(); }
        /// <summary>
        /// Stored inverted: showing names saves hideGhostNames as false.
        /// </summary>
        public void SetGhostNames(bool visible) { Preferences.hideGhostNames = !visible; saves.Save(); }
        /// <summary>
        /// Only the binding overrides are stored, as JSON that ApplyStartupSettings reloads.
        /// </summary>
        public void SaveBindings() { Preferences.bindings = input.Asset.SaveBindingOverridesAsJson(); saves.Save(); }
        public void SaveDisplay(int width, int height, bool fullscreen)
        { Preferences.width = width; Preferences.height = height; Preferences.fullscreen = fullscreen; saves.Save(); }
    }

    public sealed class AudioScreen : MenuScreen
    {
        public Slider master, music, sfx;
        public Button back;
        public TextMeshProUGUI masterValue, musicValue, sfxValue;
        public void Show(System.Action parent)
        {
            var settings = Session.Settings;
            BindSlider(master, settings.Preferences.master, settings.SetMasterVolume, masterValue);
            BindSlider(music, settings.Preferences.music, settings.SetMusicVolume, musicValue);
            BindSlider(sfx, settings.Preferences.sfx, settings.SetSfxVolume, sfxValue);
            // The back button and the screen's own close both return to the settings menu with the
            // same parent.
            Bind(back, () => Menu.Settings(parent));
            Open(() => Menu.Settings(parent)); Focus();
        }
        void BindSlider(Slider slider, float value, System.Action<float> changed, TextMeshProUGUI label)
        {
            // Clearing listeners first stops repeated Show calls from stacking handlers that would
            // save several times per change.
            slider.onValueChanged.RemoveAllListeners();
            // Setting the value without notify keeps opening the screen from calling the setter
            // and saving.
            slider.SetValueWithoutNotify(value); refresh(value);
            slider.onValueChanged.AddListener(v => { refresh(v); changed(v); });
            // The label shows a rounded percentage; 0.756 becomes 76%.
            void refresh(float v) => label.text = Mathf.RoundToInt(v * 100) + "%";
        }
    }

    public sealed class BindingCell : MonoBehaviour, ISelectHandler, IPointerEnterHandler
    {
        public string actionName;
        public int bindingIndex;
        public Button button;
        public Image icon;
        public TextMeshProUGUI fallback;
        [HideInInspector] public BindingsScreen screen;
        /// <summary>
        /// Selection calls both Reveal and Describe, while pointer hover calls only Describe; with
        /// no screen assigned, both events are ignored.
        /// </summary>
        public void OnSelect(BaseEventData data) { if (screen) { screen.Reveal(this); screen.Describe(this); } }
        public void OnPointerEnter(PointerEventData data) { if (screen) screen.Describe(this); }
    }
}
