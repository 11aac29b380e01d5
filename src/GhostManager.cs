using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Records each attempt of a level that records runs, and plays the personal best and the
    /// downloaded ghost back beside the player on the run clock. Ghosts are drawn only: no
    /// collider and no gameplay layer. Runs after the player so each sample holds where the
    /// player ended that step.
    /// </summary>
    [DefaultExecutionOrder(200)]
    public sealed class GhostManager : MonoBehaviour
    {
        sealed class Ghost { public GameObject body; public SpriteRenderer renderer; public Replay replay; }

        GameManager gameManager;
        RunTimerManager runTimer;
        GameSession session;
        Replay recording;
        readonly List<Ghost> ghosts = new List<Ghost>();
        /// <summary>
        /// The finished run of this attempt, set when it completes; null otherwise.
        /// </summary>
        public Replay CompletedRecording { get; private set; }

        public void Configure(GameManager manager, RunTimerManager timer, GameSession owner)
        {
            gameManager = manager; runTimer = timer; session = owner;
            gameManager.AttemptRestarted += StartAttempt;
            gameManager.StateChanged += HandleState;
        }

        void StartAttempt()
        {
            ClearPlayback();
            CompletedRecording = null;
            var level = session.Level;
            // Practice levels neither record nor play back.
            recording = level.recordRuns ? new Replay { levelId = level.levelId, levelRevision = runTimer.CompetitionRevision, ownerId = "local", ownerName = "YOU" } : null;
            if (recording == null) return;
            var record = session.Saves.GetRecord(level.levelId);
            var preferences = session.Settings.Preferences;
            if (preferences.personalGhost) Spawn(record.best, new Color(1, .87f, .25f, .45f));
            if (preferences.downloadedGhost) Spawn(record.downloaded, new Color(.55f, .8f, 1, .45f));
        }

        void Spawn(Replay replay, Color tint)
        {
            if (replay == null || !replay.Compatible(session.Level.levelId, runTimer.CompetitionRevision)) return;
            var body = new GameObject("Ghost " + replay.ownerName);
            var renderer = body.AddComponent<SpriteRenderer>(); renderer.color = tint; renderer.sortingOrder = 4;
            if (!session.Settings.Preferences.hideGhostNames)
            {
                var label = new GameObject("Name").AddComponent<TextMeshPro>();
                label.transform.SetParent(body.transform, false); label.transform.localPosition = new Vector3(0, 1.1f, 0);
                label.text = replay.ownerName; label.fontSize = 3; label.color = tint;
            }
            var ghost = new Ghost { body = body, renderer = renderer, replay = replay };
            ghosts.Add(ghost);
            Pose(ghost, 0);
        }

        void HandleState(GameState state)
        {
            // TryFinish reads CompletedRecording right after changing to Completed.
            if (state != GameState.Completed || recording == null) return;
            recording.finishTime = runTimer.ElapsedTime;
            AddSample();
            CompletedRecording = recording;
            recording = null;
        }

        void AddSample()
        {
            var player = session.Player;
            int frame = player.frames != null && player.frames.Length > 0 ? (int)player.State % player.frames.Length : 0;
            recording.samples.Add(new ReplaySample { time = runTimer.ElapsedTime, x = player.Position.x, y = player.Position.y, facing = player.Facing, frame = frame });
        }

        void FixedUpdate()
        {
            if (gameManager.State != GameState.Running || !gameManager.GameplayEnabled) return;
            if (recording != null) AddSample();
            foreach (var ghost in ghosts) Pose(ghost, runTimer.ElapsedTime);
        }

        /// <summary>
        /// Places a ghost at its replay's position for the clock, between the two samples around
        /// it; past its finish it stays on the last one.
        /// </summary>
        void Pose(Ghost ghost, double clock)
        {
            var samples = ghost.replay.samples;
            int next = samples.FindIndex(s => s.time >= clock);
            if (next < 0) next = samples.Count - 1;
            var to = samples[next]; var from = next > 0 ? samples[next - 1] : to;
            float t = to.time > from.time ? (float)((clock - from.time) / (to.time - from.time)) : 1;
            ghost.body.transform.position = Vector2.Lerp(new Vector2(from.x, from.y), new Vector2(to.x, to.y), t);
            var frames = session.Player.frames;
            if (frames != null && frames.Length > 0) ghost.renderer.sprite = frames[Mathf.Clamp(to.frame, 0, frames.Length - 1)];
            ghost.renderer.flipX = to.facing < 0;
        }

        public void ClearPlayback()
        {
            foreach (var ghost in ghosts) if (ghost.body) Destroy(ghost.body);
            ghosts.Clear();
        }

        void OnDestroy()
        {
            if (!gameManager) return;
            gameManager.AttemptRestarted -= StartAttempt;
            gameManager.StateChanged -= HandleState;
        }
    }
}
