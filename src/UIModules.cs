/*
 * Menu screens for per-level data: a plain information page, a paged leaderboard browser that can
 * cache a listed replay as a level's downloaded ghost, a per-level options page, and the global
 * ghost visibility settings. Screens open one another through Menu.View and pass a callback that
 * reopens the caller, so Back and confirmation prompts return to the screen that opened them. Each
 * Show call rebinds its buttons and rebuilds its text from the session's saves and settings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace EldaVel
{
    public sealed class InformationScreen : MenuScreen
    {
        public Button back;
        public void Show(System.Action returnTo)
        {
            Bind(back, returnTo); Open(returnTo); Focus();
        }
    }

    public sealed class LeaderboardScreen : MenuScreen
    {
        public Button filter, pageButton, testMode, back;
        public Button[] rows;
        public TextMeshProUGUI emptyMessage;
        public TextMeshProUGUI[] rankLabels, timeLabels, replayLabels;
        /// <summary>
        /// Owned by this screen, so the selected test Mode persists between visits.
        /// </summary>
        public readonly LeaderboardService Service = new LeaderboardService();
        int levelIndex, page;
        System.Action returnTo;
        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        /// <summary>
        /// Index into entries of the last chosen row, or -1 for none; Refresh uses it to restore
        /// focus.
        /// </summary>
        int selectedEntry = -1;

        public override bool RememberSelection { get { return false; } }

        public void Show(int index, System.Action parent)
        {
            // An out-of-range or locked level is ignored and the screen does not open.
            if (index < 0 || index >= GameSession.SceneNames.Length ||
                !GameManager.Instance.IsLevelUnlocked(index)) return;
            levelIndex = index; returnTo = parent; page = 0; selectedEntry = -1; Refresh();
            Session.GetComponent<InputManager>().BlockMenuUntilRelease();
        }

        /// <summary>
        /// Reloads the entries and rebuilds every label and binding. Each change (filter, page,
        /// test mode, selection or download) goes through here. When a notice is given, it replaces
        /// the service's message.
        /// </summary>
        void Refresh(string notice = null)
        {
            string id = GameSession.SceneNames[levelIndex];
            bool friends = Session.Settings.Preferences.leaderboardFriends;
            // The session level's spawn is passed only when browsing the level currently loaded;
            // any other level gets the fixed (2, 2).
            Vector2 spawn = Session.Level.levelId == id ? Session.Level.spawn : new Vector2(2f, 2f);
            string message;
            entries = Service.Load(id, Session.Saves.GetRecord(id), friends, spawn, out message);
            heading.text = id + " / LEADERBOARD";
            subtitle.text = notice ?? message;
            emptyMessage.gameObject.SetActive(entries.Count == 0);
            emptyMessage.text = Service.Mode == LeaderboardService.TestMode.Offline ||
                Service.Mode == LeaderboardService.TestMode.ServiceError
                    ? "NO TIMES TO SHOW\nYou can still play this level offline."
                    : "NO TIMES YET\nFinish this level to set your personal best.";
            Bind(filter, () => { Session.Settings.SetLeaderboardFriends(!friends); page = 0; selectedEntry = -1; Refresh(); },
                "SHOWING: " + (friends ? "FRIENDS" : "GLOBAL"));
            // There is always at least one page. 12 entries on 5 rows give ceil(2.4) = 3 pages; no
            // entries give 1.
            int pages = Mathf.Max(1, Mathf.CeilToInt(entries.Count / (float)rows.Length));
            // A reload may return fewer entries, so the stored page is clamped back into range.
            page = Mathf.Clamp(page, 0, pages - 1);
            for (int i = 0; i < rows.Length; i++)
            {
                // Row i on page p shows entry p × rows + i; rows past the last entry are hidden.
                int absolute = page * rows.Length + i;
                Button row = rows[i];
                row.gameObject.SetActive(absolute < entries.Count);
                if (absolute >= entries.Count) continue;
                LeaderboardEntry entry = entries[absolute];
                // entry is declared inside the loop, so each row's callback captures its own
                // entry.
                Bind(row, () => Select(entry), entry.name);
                rankLabels[i].text = (absolute + 1).ToString("00");
                timeLabels[i].text = SaveStore.TimeText(entry.time);
                replayLabels[i].text = entry.own ? "YOUR BEST" : entry.replay == null ? "NO REPLAY" : "VIEW GHOST";
                TextMeshProUGUI name = row.GetComponentInChildren<TextMeshProUGUI>();
                // Rich text is off so tags inside player names display literally.
                name.richText = false;
                name.color = entry.own ? new Color(0.02f, 0.32f, 0.48f) : new Color(0.055f, 0.115f, 0.16f);
            }
            // Next wraps from the last page back to the first.
            Bind(pageButton, () => { page = (page + 1) % pages; selectedEntry = -1; Refresh(); },
                string.Format("{0} / {1}   NEXT", page + 1, pages));
            pageButton.interactable = pages > 1;
            testMode.gameObject.SetActive(LeaderboardService.HasTestData);
            // Cycles the mode by taking its integer value plus one, modulo 5, and resets the page
            // and selection.
            Bind(testMode, () => { Service.Mode = (LeaderboardService.TestMode)(((int)Service.Mode + 1) % 5); page = 0; selectedEntry = -1; Refresh(); },
                "TEST MODE: " + Service.Mode.ToString().ToUpperInvariant());
            Bind(back, returnTo, "BACK"); Open(returnTo); Focus();
            // Maps the selection back to a row on this page. With entry 7 and 5 rows on page 1,
            // the target is row 2. A value of -1, or an entry on another page, leaves focus where
            // Focus put it.
            int target = selectedEntry - page * rows.Length;
            if (target >= 0 && target < rows.Length && rows[target].gameObject.activeSelf)
                EventSystem.current?.SetSelectedGameObject(rows[target].gameObject);
        }

        void Select(LeaderboardEntry entry)
        {
            // The index is stored first so the row regains focus after whichever Refresh follows.
            selectedEntry = entries.IndexOf(entry);
            // Own times and entries without a replay have nothing to download, so only a message
            // is shown.
            if (entry.own || entry.replay == null)
            { Refresh(entry.own ? "YOUR LOCAL BEST / NO DOWNLOAD NEEDED" : "NO REPLAY AVAILABLE / THIS TIME STILL COUNTS"); return; }
            Replay current = Session.Saves.GetRecord(GameSession.SceneNames[levelIndex]).downloaded;
            ConfirmationScreen prompt = Menu.View.downloadGhost;
            prompt.heading.text = current == null ? "USE TEST GHOST?" : "REPLACE GHOST?";
            prompt.subtitle.text = LevelMenuScreen.SafeName(entry.name) + " / " + SaveStore.TimeText(entry.time) +
                "\nDevelopment test replay, not a real clear.\n" +
                (current == null ? "Cache this replay for this level?" : "Replace this level's downloaded ghost?\nYour personal best stays.");
            // Confirming downloads the replay; cancelling just rebuilds this screen.
            prompt.Show(() => Download(entry), () => Refresh());
            Session.GetComponent<InputManager>().BlockMenuUntilRelease();
        }

        void Download(LeaderboardEntry entry)
        {
            string json, failure;
            // A failed fetch shows the service's reason and leaves the stored ghost untouched.
            if (!Service.TryGetReplay(entry, out json, out failure)) { Refresh(failure); return; }
            string id = GameSession.SceneNames[levelIndex];
            bool imported = Session.Saves.ImportDownloaded(id, json);
            // A failed import is reported as a save failure when the save system holds a warning,
            // otherwise as an invalid replay.
            Refresh(imported ? "TEST GHOST SAVED / OTHER LEVELS UNCHANGED"
                : string.IsNullOrEmpty(Session.Saves.Warning) ? "REPLAY INVALID / PREVIOUS GHOST KEPT" : "SAVE FAILED / PREVIOUS GHOST KEPT");
        }
    }

    public sealed class LevelMenuScreen : MenuScreen
    {
        public Button play, leaderboard, ghostSettings, removeDownloaded, back;
        public TextMeshProUGUI bestValue, deathsValue, previousValue, downloadedOwner, downloadedTime, visibilityValue;
        public int LevelIndex { get; private set; }

        public override bool RememberSelection { get { return false; } }

        public void Show(int index)
        {
            if (index < 0 || index >= GameSession.SceneNames.Length ||
                !GameManager.Instance.IsLevelUnlocked(index)) return;
            LevelIndex = index; string id = GameSession.SceneNames[index]; Record record = Session.Saves.GetRecord(id);
            heading.text = id + " / LEVEL OPTIONS";
            // A BestTime of zero or less means no clear yet, and the label also drops to a smaller
            // font.
            string best = record.BestTime > 0 ? SaveStore.TimeText(record.BestTime) : "NO TIME YET";
            Replay ghost = record.downloaded; string owner = ghost == null ? "NONE" : SafeName(ghost.ownerName);
            Preferences preferences = Session.Settings.Preferences;
            bestValue.text = best; bestValue.fontSize = record.BestTime > 0 ? 16 : 10;
            deathsValue.text = record.deaths.ToString();
            // A positive previousBestTime is shown with a LEVEL UPDATED note in red. Otherwise a
            // hint appears only when there is no best time yet.
            previousValue.text = record.previousBestTime > 0
                ? "! PREVIOUS BEST  " + SaveStore.TimeText(record.previousBestTime) + "\nLEVEL UPDATED"
                : record.BestTime <= 0 ? "Finish this level to set a best." : "";
            previousValue.color = record.previousBestTime > 0 ? new Color(0.54f, 0.2f, 0.24f) : new Color(0.16f, 0.28f, 0.33f);
            downloadedOwner.text = ghost == null ? "NO GHOST DOWNLOADED" : owner;
            downloadedTime.text = ghost == null ? "Pick a replay in Leaderboard." : SaveStore.TimeText(ghost.finishTime);
            downloadedTime.fontSize = ghost == null ? 7 : 12;
            visibilityValue.text = "YOUR GHOST  " + (preferences.personalGhost ? "ON" : "OFF") +
                "    DOWNLOADED  " + (preferences.downloadedGhost ? "ON" : "OFF");
            subtitle.text = record.downloadedRemovalNotice ?? "";
            if (!string.IsNullOrEmpty(Session.Saves.Warning)) subtitle.text += "\nSAVE FAILED - CHECK STORAGE";
            Bind(play, () => Session.LoadLevel(LevelIndex), "PLAY LEVEL");
            // Play is disabled when this level's scene cannot be loaded.
            play.interactable = Application.CanStreamedLevelBeLoaded(id);
            Bind(leaderboard, ShowLeaderboard, "LEADERBOARD");
            // directReturn is true so Back on the ghost screen reopens these options instead of
            // Settings.
            Bind(ghostSettings, () => Menu.View.ghostData.Show(() => Show(LevelIndex), true), "GHOST VISIBILITY");
            Bind(removeDownloaded, ConfirmRemoval, "REMOVE DOWNLOAD");
            // Remove can be clicked only when a downloaded ghost exists.
            removeDownloaded.interactable = ghost != null;
            Bind(back, ReturnToLevels, "BACK");
            Open(ReturnToLevels);
            Focus();
            Session.GetComponent<InputManager>().BlockMenuUntilRelease();
        }

        void ReturnToLevels()
        {
            // Level select holds four levels per page, so level 6 opens page 1 and focuses its
            // button 2.
            Menu.LevelSelect(LevelIndex / 4);
            EventSystem.current?.SetSelectedGameObject(Menu.View.levels.levels[LevelIndex % 4].gameObject);
        }

        void ShowLeaderboard()
        {
            Menu.View.leaderboardBrowser.Show(LevelIndex, () => Show(LevelIndex));
        }

        void ConfirmRemoval()
        {
            ConfirmationScreen prompt = Menu.View.deleteData;
            string id = GameSession.SceneNames[LevelIndex];
            prompt.heading.text = "REMOVE GHOST?";
            prompt.subtitle.text = "Remove the downloaded ghost for " + id + "?\nYour best time, personal ghost, deaths\nand progress stay.";
            // Both outcomes reopen this screen so its labels reflect the result.
            prompt.Show(() => { Session.Saves.RemoveDownloaded(id); Show(LevelIndex); }, () => Show(LevelIndex));
        }

        internal static string SafeName(string value)
        {
            // Blank names become a placeholder. Angle brackets are stripped and line breaks become
            // spaces, so a name stays on one line.
            if (string.IsNullOrWhiteSpace(value)) return "UNKNOWN PLAYER";
            value = value.Replace("<", "").Replace(">", "").Replace("\n", " ").Replace("\r", " ");
            // A name over 22 characters keeps its first 21 plus an ellipsis, so a 30-character
            // name displays as 22.
            return value.Length <= 22 ? value : value.Substring(0, 21) + "…";
        }
    }

    public sealed class GhostDataScreen : MenuScreen
    {
        public Toggle personal, downloaded, names;
        public Button deleteData, back;

        /// <summary>
        /// directReturn decides where Back goes: straight to parent, or to Settings with parent as
        /// Settings' own return.
        /// </summary>
        public void Show(System.Action parent, bool directReturn = false)
        {
            SettingsManager settings = Session.Settings;
            BindToggle(personal, settings.Preferences.personalGhost, settings.SetPersonalGhost);
            BindToggle(downloaded, settings.Preferences.downloadedGhost, settings.SetDownloadedGhost);
            // The names toggle is on when names are not hidden, the inverse of the stored flag.
            BindToggle(names, !settings.Preferences.hideGhostNames, settings.SetGhostNames);
            Bind(deleteData, () =>
            {
                ConfirmationScreen prompt = Menu.View.deleteData;
                prompt.heading.text = "REMOVE GHOSTS?";
                prompt.subtitle.text = string.Format("Remove {0} downloaded ghosts?\nYour best times, personal ghosts,\ndeaths and progress stay.",
                    Session.Store.DownloadedCount);
                // After removing or cancelling, the screen reopens with the same arguments so the
                // count and notices refresh.
                prompt.Show(() => { Session.Saves.RemoveAllDownloaded(); Show(parent, directReturn); }, () => Show(parent, directReturn));
            }, "REMOVE ALL DOWNLOADED GHOSTS");
            subtitle.text = string.IsNullOrEmpty(Session.Saves.Warning)
                ? "Visibility applies to every level.\nRemoval affects downloaded ghosts only."
                : "Could not save changes. Check storage.";
            int affected = 0; string notice = "";
            // Counts the records that carry a removal notice and keeps the text of the first one;
            // the post-increment test is true only for the first match. With three such records,
            // the subtitle shows the first notice and then "Plus 2 other level(s)."
            foreach (Record candidate in Session.Store.Data.performance.records)
                if (candidate != null && !string.IsNullOrEmpty(candidate.downloadedRemovalNotice))
                    if (affected++ == 0) notice = candidate.levelId + ": " + candidate.downloadedRemovalNotice;
            // A save warning takes priority over removal notices.
            if (affected > 0 && string.IsNullOrEmpty(Session.Saves.Warning))
                subtitle.text = notice + (affected > 1 ? string.Format("\nPlus {0} other level(s).", affected - 1) : "");
            System.Action returnTo = directReturn ? parent : () => Menu.Settings(parent);
            Bind(back, returnTo); Open(returnTo); Focus();
        }

        void BindToggle(Toggle toggle, bool value, System.Action<bool> changed)
        {
            // Clearing the listeners and setting the value without notifying means repeated Show
            // calls neither stack callbacks nor fire one for the initial value.
            toggle.onValueChanged.RemoveAllListeners();
            toggle.SetIsOnWithoutNotify(value);
            // Each change made by the user plays the menu cue before the new value is passed on.
            toggle.onValueChanged.AddListener(v => { Session.Audio.PlayCue(GameSound.Menu); changed(v); });
        }
    }
}
