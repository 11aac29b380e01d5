using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Owns the session's SaveStore and the record updates that gameplay and menus ask for.
    /// </summary>
    public sealed class SaveManager : MonoBehaviour
    {
        public SaveStore Store { get; private set; }
        public SaveData Data => Store.Data;
        // Non-null when the last load or save failed.
        public string Warning => Store?.Error;

        public void Initialize() => Store ??= new SaveStore(Application.persistentDataPath);
        public bool Save() => Store.Save();
        public Record GetRecord(string levelId) => Store.For(levelId);

        public void RecordDeath(string levelId)
        {
            GetRecord(levelId).deaths++;
            Save();
        }

        /// <summary>
        /// Only a positive time that beats the stored best, run at the level's current revision,
        /// is kept, together with its replay.
        /// </summary>
        public bool TryUpdatePersonalBest(string levelId, double time, Replay replay, int revision)
        {
            if (time <= 0 || revision != Store.RevisionFor(levelId)) return false;
            var record = GetRecord(levelId);
            if (record.BestTime > 0 && time >= record.BestTime) return false;
            record.bestTime = time; record.best = replay; record.levelRevision = revision;
            return true;
        }

        /// <summary>
        /// The first removal notice the player has not seen yet, or null.
        /// </summary>
        public Record PendingGhostNotice => Data.performance.records.Find(r => r != null && !string.IsNullOrEmpty(r.downloadedRemovalNotice) && !r.downloadedRemovalNoticeSeen);

        public void AcknowledgeGhostNotice(Record record)
        {
            record.downloadedRemovalNoticeSeen = true;
            Save();
        }

        public bool ImportDownloaded(string levelId, string json) => Store.ImportDownloaded(levelId, json);
        public bool RemoveDownloaded(string levelId) => Store.RemoveDownloaded(levelId);
        public bool RemoveAllDownloaded() => Store.RemoveAllDownloaded();
    }
}
