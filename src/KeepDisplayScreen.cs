/*
 * Asks the player to confirm a resolution or fullscreen change and reverts it after fifteen
 * seconds. Show remembers the current display, applies the requested one outside the editor and
 * starts the countdown. Keep saves the requested values to settings. Revert, the timeout or
 * disabling the screen restores the old values. Pending guards every path, so only the first of
 * them acts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EldaVel
{
    public sealed class KeepDisplayScreen : MenuScreen
    {
        public Button revert, keep;
        Vector2Int originalSize;
        Vector2Int requestedSize;
        bool originalFullscreen;
        bool requestedFullscreen;
        float deadline;
        System.Action returnTo;
        public bool Pending { get; private set; }
        public override bool RememberSelection { get { return false; } }

        public void Show(Vector2Int size, bool fullscreen, System.Action back)
        {
            originalSize = new Vector2Int(Screen.width, Screen.height);
            originalFullscreen = Screen.fullScreen;
            requestedSize = size;
            requestedFullscreen = fullscreen;
            returnTo = back;
            Pending = true;
            deadline = Time.unscaledTime + 15f;
            if (!Application.isEditor) Screen.SetResolution(size.x, size.y, fullscreen);
            Bind(revert, Revert);
            Bind(keep, Keep);
            Open(Revert);
            // Called once here so the countdown text is set before the first Update.
            TickCountdown();
            Focus();
        }

        void Update()
        {
            TickCountdown();
        }

        public void TickCountdown()
        {
            if (!Pending) return;
            // Rounds up, so 14.2 seconds left shows as 15, and the revert fires only once the
            // deadline has passed.
            int remaining = Mathf.CeilToInt(deadline - Time.unscaledTime);
            if (remaining <= 0) { Revert(); return; }
            subtitle.text = "Keep this display setting?\nReverting in " + remaining + " seconds.";
        }

        void Keep()
        {
            if (!Pending) return;
            Pending = false;
            Session.Settings.SaveDisplay(requestedSize.x, requestedSize.y, requestedFullscreen);
            returnTo();
        }

        public void Revert()
        {
            if (!Pending) return;
            Restore();
            returnTo();
        }

        void Restore()
        {
            if (!Application.isEditor) Screen.SetResolution(originalSize.x, originalSize.y, originalFullscreen);
            Pending = false;
        }

        /// <summary>
        /// Leaving the screen by any other route while a change is pending restores the old display
        /// without calling the return action.
        /// </summary>
        void OnDisable() { if (Pending) Restore(); }
    }
}
