using System;
using System.Collections.Generic;

namespace EldaVel
{
    /// <summary>
    /// The save file's schema, read and written by SaveStore with JsonUtility. A new instance is a
    /// valid current save.
    /// </summary>
    [Serializable] public sealed class SaveData
    {
        public int version = SaveStore.CurrentSchemaVersion;
        public Progress progression = new Progress();
        public Preferences preferences = new Preferences();
        public Performance performance = new Performance();
    }

    [Serializable] public sealed class Progress
    {
        public bool[] completed = new bool[20];
        public bool[] secrets = new bool[4];
        public bool legacyWorld4Unlocked;
    }

    /// <summary>
    /// Defaults stay inside the clamps of SettingsManager.SetCRT.
    /// </summary>
    [Serializable] public sealed class Preferences
    {
        public string bindings = "";
        public float master = 1, music = 1, sfx = 1;
        public int width = 1920, height = 1080;
        public bool fullscreen = true;
        public bool crtEnabled = true;
        public float crtScanlines = .25f, crtCurvature = .05f, crtSoftness = .5f, crtVignette = .3f;
        public bool personalGhost = true, downloadedGhost = true, leaderboardFriends, hideGhostNames;
    }

    [Serializable] public sealed class Performance { public List<Record> records = new List<Record>(); }

    [Serializable] public sealed class Record
    {
        public string levelId;
        public int levelRevision = 1;
        public double bestTime;
        public Replay best;
        public double previousBestTime;
        public int previousBestRevision;
        public Replay previousBestReplay;
        public Replay downloaded;
        public string downloadedAtUtc = "";
        public string downloadedRemovalNotice = "";
        public bool downloadedRemovalNoticeSeen;
        public int deaths;
        /// <summary>
        /// Older saves kept the best time only in the best replay's finish time.
        /// </summary>
        public double BestTime => bestTime > 0 ? bestTime : best != null && best.finishTime > 0 ? best.finishTime : 0;
    }

    [Serializable] public sealed class Replay
    {
        public string levelId;
        public int levelRevision = 1;
        public double finishTime;
        public string ownerId = "";
        public string ownerName = "";
        public List<ReplaySample> samples = new List<ReplaySample>();
        /// <summary>
        /// A replay plays only on its own level and revision, and only when it is whole: a positive
        /// finish time and samples in time order.
        /// </summary>
        public bool Compatible(string id, int revision)
        {
            if (levelId != id || levelRevision != revision || !(finishTime > 0) || double.IsInfinity(finishTime) || samples == null || samples.Count == 0) return false;
            for (int index = 0; index < samples.Count; index++)
                if (samples[index] == null || index > 0 && samples[index].time < samples[index - 1].time) return false;
            return true;
        }
    }

    /// <summary>
    /// One fixed step of a run: where the player was, which way it faced and which ghost frame it
    /// showed.
    /// </summary>
    [Serializable] public sealed class ReplaySample { public double time; public float x, y; public int facing = 1, frame; }
}
