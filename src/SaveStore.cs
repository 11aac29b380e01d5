/*
 * Loads one JSON save file when constructed, falling back to its .bak copy, migrates older schemas
 * to version 4 and keeps each level's record in step with the level's current revision. Personal
 * times, downloaded ghosts and preferences all live in the single Data object. The mutating
 * methods change Data in memory and then call Save; the ghost import and removal methods roll
 * their change back if the write fails. Save writes through a .tmp file and keeps the previous
 * file as .bak. After a migration it also copies the pre-migration file aside once. Error holds
 * the last load or save problem for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// All later calls read and change the Data chosen by the constructor.
    /// </summary>
    public sealed class SaveStore
    {
        /// <summary>
        /// Full path of the main save file; the .bak, .tmp and .pre-v4.bak names are built by
        /// appending to it.
        /// </summary>
        string path;
        public const int CurrentSchemaVersion = 4;
        /// <summary>
        /// Maps a level id to its current revision; the constructor parameter replaces
        /// LevelRevisions.Current when given.
        /// </summary>
        Func<string, int> revisionFor;
        /// <summary>
        /// File the loaded data was migrated from; it stays set until the next successful Save
        /// copies it aside.
        /// </summary>
        string migrationSource;
        public string Error { get; private set; }
        public SaveData Data { get; private set; } = new SaveData();
        /// <summary>
        /// Cleared only when the file on disk has a newer schema, so Save never overwrites data
        /// this version cannot read.
        /// </summary>
        bool canSave = true;
        public SaveStore(string directory = null, Func<string, int> revisions = null)
        {
            revisionFor = revisions ?? LevelRevisions.Current;
            path = Path.Combine(directory ?? Application.persistentDataPath, "eldavel-v1.json");
            // The main file is tried first. The backup is read only if the main file is missing,
            // fails validation or throws, and the first valid candidate ends the loop.
            foreach (var candidate in new[] { path, path + ".bak" })
                try
                {
                    if (!File.Exists(candidate)) continue;
                    var loaded = JsonUtility.FromJson<SaveData>(File.ReadAllText(candidate));
                    // A newer file stops the search without trying the backup and blocks saving,
                    // leaving Data as a fresh SaveData.
                    if (loaded != null && loaded.version > CurrentSchemaVersion)
                    {
                        canSave = false;
                        Error = "Save was created by a newer game version. It has not been changed.";
                        break;
                    }
                    // A candidate with any structural problem is skipped silently; an older file
                    // with 16 levels and 3 secrets still passes ValidProgression.
                    if (loaded == null || loaded.version < 1 || loaded.version > CurrentSchemaVersion ||
                        !ValidProgression(loaded) || loaded.preferences == null || loaded.performance?.records == null)
                        continue;
                    Data = loaded;
                    if (loaded.version < CurrentSchemaVersion)
                    {
                        migrationSource = candidate;
                        // Four-world saves grow to 20 levels and 4 secrets, with Resize padding
                        // the new slots with false. The legacy flag is true when every old secret
                        // was found or any of levels 12 to 15 was completed; for example, secrets
                        // {true,true,false} and completed[13] true give true.
                        if (loaded.progression.completed.Length == 16)
                        {
                            loaded.progression.legacyWorld4Unlocked =
                                Array.TrueForAll(loaded.progression.secrets, found => found);
                            for (var index = 12; index < 16; index++)
                                loaded.progression.legacyWorld4Unlocked |= loaded.progression.completed[index];
                            Array.Resize(ref loaded.progression.completed, 20);
                            Array.Resize(ref loaded.progression.secrets, 4);
                        }
                    }
                    foreach (var savedRecord in Data.performance.records)
                        if (savedRecord != null)
                        {
                            // Stores the value read through BestTime back into the serialized
                            // bestTime field.
                            savedRecord.bestTime = savedRecord.BestTime;
                            // Placeholder replays with no content become null, so later null
                            // checks treat them as missing.
                            if (IsEmptyReplay(savedRecord.best)) savedRecord.best = null;
                            if (IsEmptyReplay(savedRecord.previousBestReplay))
                                savedRecord.previousBestReplay = null;
                            if (IsEmptyReplay(savedRecord.downloaded)) savedRecord.downloaded = null;
                        }
                    // Set before any Save below, so a migrated file is written as the current
                    // schema.
                    Data.version = CurrentSchemaVersion;
                    var aligned = false;
                    foreach (var saved in Data.performance.records)
                        if (saved != null) aligned |= AlignRevision(saved);
                    // The file is rewritten here only if a revision or ghost changed; a
                    // schema-only migration stays in memory, with migrationSource kept, until the
                    // next Save. When nothing changed, an error left by a failed earlier candidate
                    // is cleared, because a valid save was loaded.
                    if (aligned) Save();
                    if (!aligned) Error = null;
                    break;
                }
                catch (Exception exception)
                {
                    // The loop moves on to the backup, so this message lasts only if the backup
                    // also fails to load.
                    Error = exception.Message;
                }
        }
        static bool ValidProgression(SaveData data)
        {
            // A missing progression or missing arrays count as length zero and so fail both
            // accepted shapes.
            var completed = data.progression?.completed?.Length ?? 0;
            var secrets = data.progression?.secrets?.Length ?? 0;
            // Reads as (20 levels and 4 secrets) or (an older version with 16 levels and 3
            // secrets); a version 4 file with 16 levels is rejected.
            return completed == 20 &&
                secrets == 4 ||
                data.version < CurrentSchemaVersion && completed == 16 && secrets == 3;
        }
        /// <summary>
        /// A non-null replay with no level id, zero finish time and no samples counts as no replay
        /// at all.
        /// </summary>
        static bool IsEmptyReplay(Replay replay) =>
            replay != null && string.IsNullOrEmpty(replay.levelId) &&
            replay.finishTime == 0 && (replay.samples == null || replay.samples.Count == 0);
        /// <summary>
        /// The revision is at least 1, so a lookup returning 0 or a negative number gives 1.
        /// </summary>
        public int RevisionFor(string id) => Math.Max(1, revisionFor(id));
        /// <summary>
        /// Returns true if the record changed and needs writing; callers decide when to save.
        /// </summary>
        bool AlignRevision(Record record)
        {
            var current = RevisionFor(record.levelId);
            var changed = false;
            // A revision change invalidates the best run. A positive best time and its replay move
            // to the previous-best fields along with the revision they were set on. Example: best
            // 42.1 on revision 2 with current revision 3 gives previousBestTime 42.1,
            // previousBestRevision 2, bestTime 0 and levelRevision 3.
            if (record.levelRevision != current)
            {
                if (record.BestTime > 0)
                {
                    record.previousBestTime = record.BestTime;
                    record.previousBestRevision = record.levelRevision;
                    record.previousBestReplay = record.best;
                }
                record.bestTime = 0; record.best = null; record.levelRevision = current; changed = true;
            }
            // The notice tells an outdated ghost apart from one that fails Compatible for another
            // reason, and is marked unseen.
            if (record.downloaded != null && !record.downloaded.Compatible(record.levelId, current))
            {
                record.downloadedRemovalNoticeSeen = false;
                record.downloadedRemovalNotice = record.downloaded.levelRevision != current ?
                    "Level updated: downloaded ghost removed." :
                    "Damaged or incompatible downloaded ghost removed.";
                record.downloaded = null; record.downloadedAtUtc = ""; changed = true;
            }
            return changed;
        }
        /// <summary>
        /// A missing record is created and added without saving; an existing one is aligned and
        /// saved at once if alignment changed it.
        /// </summary>
        public Record For(string id)
        {
            Record record = Data.performance.records.Find(r => r != null && r.levelId == id);
            if (record == null){ record = new Record { levelId = id, levelRevision = RevisionFor(id) }; Data.performance.records.Add(record); }
            else if (AlignRevision(record)) Save();
            return record;
        }
        public bool Unlocked(int index) => GameManager.IsUnlocked(Data.progression, index);
        /// <summary>
        /// Removes only downloaded ghosts; personal records stay.
        /// </summary>
        [Obsolete("Use RemoveAllDownloaded. Personal records are protected.")]
        public void ClearPerformance() => RemoveAllDownloaded();
        /// <summary>
        /// Returns false without touching disk when saving is blocked, or when any file step
        /// throws; Data keeps its in-memory changes either way.
        /// </summary>
        public bool Save()
        {
            if (!canSave) return false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The pre-migration copy is made only if none exists yet, so an earlier copy is
                // never replaced.
                if (migrationSource != null &&
                    !File.Exists(path + ".pre-v" + CurrentSchemaVersion + ".bak"))
                    File.Copy(migrationSource, path + ".pre-v" + CurrentSchemaVersion + ".bak");
                var temporary = path + ".tmp";
                File.WriteAllText(temporary, JsonUtility.ToJson(Data));
                // File.Replace swaps in the new file and keeps the old one as .bak; with no
                // existing file, the temp file is simply moved.
                if (File.Exists(path)) File.Replace(temporary, path, path + ".bak"); else File.Move(temporary, path);
                migrationSource = null; Error = null; return true;
            }
            catch (Exception exception) { Error = "Could not save: " + exception.Message; Debug.LogWarning(Error); return false; }
        }
        public int DownloadedCount => Data.performance.records.FindAll(r => r != null && r.downloaded != null).Count;
        public bool ImportDownloaded(string id, string json, string localOwnerId = null)
        {
            Replay replay;
            try { replay = JsonUtility.FromJson<Replay>(json); } catch { return false; }
            // Rejects unknown level ids, JSON that parses to null and ghosts that are not
            // Compatible with the level's current revision.
            if (Array.IndexOf(GameSession.SceneNames, id) < 0 || replay == null ||
                !replay.Compatible(id, RevisionFor(id))) return false;
            // When an owner id is given, a ghost owned by the local player is refused.
            if (!string.IsNullOrEmpty(localOwnerId) && replay.ownerId == localOwnerId) return false;
            // Looked up before For, which may create and add a record; the rollback removes that
            // record only when it was new.
            var existing = Data.performance.records.Find(r => r != null && r.levelId == id);
            var record = For(id);
            var oldReplay = record.downloaded;
            var oldDate = record.downloadedAtUtc;
            var oldNotice = record.downloadedRemovalNotice;
            // A new ghost clears any earlier removed-ghost notice.
            record.downloadedRemovalNotice = "";
            record.downloaded = replay; record.downloadedAtUtc = DateTime.UtcNow.ToString("O");
            // If the write fails, the old ghost, date and notice are restored so memory matches
            // the file.
            if (Save()) return true;
            record.downloaded = oldReplay; record.downloadedAtUtc = oldDate;
            record.downloadedRemovalNotice = oldNotice;
            if (existing == null) Data.performance.records.Remove(record);
            return false;
        }
        public bool RemoveDownloaded(string id)
        {
            var record = Data.performance.records.Find(r => r != null && r.levelId == id);
            // Nothing to remove counts as success.
            if (record == null || record.downloaded == null) return true;
            var old = record.downloaded; var oldDate = record.downloadedAtUtc;
            record.downloaded = null; record.downloadedAtUtc = "";
            if (Save()) return true;
            record.downloaded = old; record.downloadedAtUtc = oldDate; return false;
        }
        public bool RemoveAllDownloaded()
        {
            var affected = Data.performance.records.FindAll(r => r != null && r.downloaded != null);
            if (affected.Count == 0) return true;
            // The snapshots share affected's order, so index i in each list belongs to the same
            // record during rollback.
            var oldReplays = affected.ConvertAll(r => r.downloaded);
            var oldDates = affected.ConvertAll(r => r.downloadedAtUtc);
            foreach (var record in affected) { record.downloaded = null; record.downloadedAtUtc = ""; }
            if (Save()) return true;
            for (var index = 0; index < affected.Count; index++)
            { affected[index].downloaded = oldReplays[index]; affected[index].downloadedAtUtc = oldDates[index]; }
            return false;
        }
        /// <summary>
        /// Values at or below zero mean no time. For example, 83.5 is shown as 01:23.500. The time is
        /// rounded to the millisecond first, so 59.9996 is shown as 01:00.000.
        /// </summary>
        public static string TimeText(double t) => t <= 0 ? "--:--.---" : $"{(int)((t = Math.Round(t, 3, MidpointRounding.AwayFromZero)) / 60):00}:{(t % 60):00.000}";
    }
}
