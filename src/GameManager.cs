/*
 * Holds the attempt state machine and campaign progression. Every transition goes through
 * ChangeState, which notifies listeners only on a real change. The Try methods check the current
 * state and return false when a request does not apply. FixedUpdate moves Ready to Running on the
 * first move or jump input. TryDie and TryFinish write deaths, completions, secrets and personal
 * bests through the save manager, so ConfigureProgression must run before either is reached.
 * RestartAttempt bumps AttemptNumber before raising its two reset events.
 */
using System;
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// The lower order runs this Awake before order-0 scripts such as GameSession, so Instance is
    /// already set when they use it.
    /// </summary>
    [DefaultExecutionOrder(-300)]
    public sealed class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }
        public GameState State { get; private set; } = GameState.Menu;
        public int AttemptNumber { get; private set; }

        public event Action<GameState> StateChanged;
        public event Action AttemptResetting;
        public event Action AttemptRestarted;

        [SerializeField] SaveManager saves;
        [SerializeField] LevelDefinition level;
        [SerializeField] GhostManager ghosts;
        /// <summary>
        /// The state restored on resume: Ready or Running, the only states TryPause accepts.
        /// </summary>
        GameState beforePause;
        GameInput input;
        public double PreviousBest { get; private set; }
        public bool NewRecord { get; private set; }
        RunTimerManager runTimer;

        public void ConfigureProgression(SaveManager saveManager, LevelDefinition currentLevel, GhostManager ghostManager)
        {
            saves = saveManager; level = currentLevel; ghosts = ghostManager;
            runTimer = GetComponent<RunTimerManager>();
        }
        public bool IsLevelUnlocked(int index) => IsUnlocked(saves.Data.progression, index);
        public static bool IsUnlocked(Progress progress, int index)
        {
            // Rejects out-of-range indices before any progress array is indexed.
            if (index < 0 || index >= GameSession.SceneNames.Length) return false;
            // The optional extra world opens only once every secret has been found.
            if (index >= 16)
                if (progress.secrets.Length == 4 && Array.TrueForAll(progress.secrets, found => found))
                    return index == 16 || progress.completed[index - 1];
                else return false;
            // W1-1 is always available, and a completed level stays open.
            if (index == 0 || progress.completed[index])
                return true;
            // A legacy unlock flag opens the first level of world 4.
            if (index == 12 && progress.legacyWorld4Unlocked)
                return true;
            // The first level of each world needs all four levels of the previous
            // world. Every other level follows its own preceding level.
            if (index % 4 == 0)
            {
                // Checks the four previous levels; index 8, for example, needs 4 through 7
                // completed.
                for (int previous = index - 4; previous < index; previous++)
                    if (!progress.completed[previous]) return false;
                return true;
            }
            return progress.completed[index - 1];
        }

        // The guards make a second same-frame event a silent no-op, so co-located
        // actors and a double-stepping collider cannot penalize an attempt twice.
        public bool TryDie()
        {
            if (State != GameState.Running) return false;
            ChangeState(GameState.Dead);
            // The state changes before the death is recorded, so a repeat call this step fails at
            // the guard and is not saved twice.
            saves.RecordDeath(level.levelId);
            return true;
        }

        public bool TryFinish(bool secret)
        {
            if (State != GameState.Running) return false;
            int index = level.campaignIndex;
            // Secret exits are authored on the final level of each world.
            if (secret && (index < 0 || index > 15 || index % 4 != 3))
                return false;
            // The state changes before any save work, so a repeat call returns false even when the
            // save is skipped below.
            ChangeState(secret ? GameState.Secret : GameState.Completed);
            // Unrecorded levels still finish, but they touch no save data and report no record.
            if (!level.recordRuns)
            {
                PreviousBest = 0;
                NewRecord = false;
                return true;
            }
            var previousRecord = saves.GetRecord(level.levelId);
            // Read before any update, so PreviousBest holds the best time from before this run.
            PreviousBest = previousRecord.BestTime;
            NewRecord = false;
            if (secret)
                saves.Data.progression.secrets[index / 4] = true;
            else
            {
                if (index >= 0 && index < GameSession.SceneNames.Length)
                    saves.Data.progression.completed[index] = true;
                // NewRecord is whatever the save manager reports for this time, recording and
                // revision.
                NewRecord = saves.TryUpdatePersonalBest(
                    level.levelId,
                    runTimer.ElapsedTime,
                    ghosts.CompletedRecording,
                    runTimer.CompetitionRevision);
            }
            // One save covers the completion, secret and best-time changes together.
            saves.Save();
            return true;
        }

        public bool TryPause()
        {
            if (State != GameState.Ready && State != GameState.Running) return false;
            beforePause = State;
            ChangeState(GameState.Paused);
            return true;
        }

        public bool TryResume()
        {
            if (State != GameState.Paused) return false;
            ChangeState(beforePause);
            return true;
        }

        public bool GameplayEnabled => input != null && input.Gameplay.enabled;

        void Awake() => Instance = this;

        public void ConnectInput(GameInput gameInput)
        {
            input = gameInput;
        }

        void FixedUpdate()
        {
            if (State != GameState.Ready || !GameplayEnabled) return;
            // A horizontal input of magnitude at least 0.15 or a queued jump starts the run.
            bool started = Mathf.Abs(input.Move.ReadValue<Vector2>().x) >= .15f || input.JumpQueued;
            if (started) ChangeState(GameState.Running);
        }

        public void ChangeState(GameState newState)
        {
            // Same-state requests return early, so StateChanged is never raised without a change.
            if (State == newState) return;
            State = newState;
            StateChanged?.Invoke(State);
        }

        public void RestartAttempt()
        {
            NewRecord = false;
            PreviousBest = 0;
            // Incremented before the events, so handlers see the new number; GameplayActor
            // compares it to avoid resetting twice for one attempt.
            AttemptNumber++;
            ChangeState(GameState.Ready);
            // AttemptResetting is always raised before AttemptRestarted.
            AttemptResetting?.Invoke();
            AttemptRestarted?.Invoke();
        }

        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
