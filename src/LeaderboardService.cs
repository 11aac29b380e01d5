using System.Collections.Generic;
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// own marks the player's row; friend is set together with it for the local best.
    /// </summary>
    public sealed class LeaderboardEntry { public string name; public double time; public bool own; public bool friend; public Replay replay; }
    /// <summary>Local-only leaderboard stand-in used while Steam is not connected.</summary>
    public sealed class LeaderboardService
    {
        public enum TestMode { Available, Offline, ServiceError, DownloadError, InvalidReplay }
        public TestMode Mode { get; set; }
        public static bool HasTestData { get => false; }
        public List<LeaderboardEntry> Load(string id, Record record, bool friends,
                                           Vector2 previewOrigin, out string message)
        {
            // Only the local best is listed; never show fixture data as if it came from Steam.
            List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            message = "STEAM NOT CONNECTED / LOCAL BEST ONLY";
            // A BestTime of zero or less means no record, and the list comes back empty.
            if (record.BestTime > 0) entries.Add(new LeaderboardEntry { name = "YOU (LOCAL BEST)", time = record.BestTime, own = true, friend = true });
            // Sorted ascending, so the fastest time comes first.
            entries.Sort((a, b) => a.time.CompareTo(b.time));
            return entries;
        }
        public bool TryGetReplay(LeaderboardEntry entry, out string json, out string message)
        {
            json = null;
            // Personal best is active while local; no need to download yourself.
            if (entry.own) { message = "THIS IS YOUR PERSONAL BEST / NO DOWNLOAD NEEDED"; return false; }
            if (entry.replay == null) { message = "NO REPLAY AVAILABLE / TIME REMAINS VALID"; return false; }
            // HasTestData is always false, so every entry that is not own and has a replay ends
            // here.
            if (!HasTestData) { message = "STEAM NOT CONNECTED"; return false; }
            if (Mode == TestMode.Offline || Mode == TestMode.ServiceError || Mode == TestMode.DownloadError) { message = "TEST DOWNLOAD FAILED / PREVIOUS GHOST KEPT"; return false; }
            // A JSON round trip gives a separate copy, so changing the revision leaves the stored
            // replay untouched.
            Replay copy = JsonUtility.FromJson<Replay>(JsonUtility.ToJson(entry.replay));
            // Deterministic test path: verify that incompatible downloads are rejected too.
            if (Mode == TestMode.InvalidReplay) copy.levelRevision++;
            json = JsonUtility.ToJson(copy); message = ""; return true;
        }
    }
}
