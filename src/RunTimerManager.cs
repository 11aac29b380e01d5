using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// The run clock: counts fixed steps while the attempt is Running with gameplay enabled, and
    /// restarts with each attempt.
    /// </summary>
    public sealed class RunTimerManager : MonoBehaviour
    {
        GameManager gameManager;
        public double ElapsedTime { get; private set; }
        /// <summary>
        /// The level's revision when the attempt started, so a record is kept only for the
        /// revision it was run on.
        /// </summary>
        public int CompetitionRevision { get; private set; } = 1;

        public void Configure(GameManager manager)
        {
            if (gameManager) gameManager.AttemptResetting -= Restart;
            gameManager = manager;
            gameManager.AttemptResetting += Restart;
        }

        void Restart()
        {
            ElapsedTime = 0;
            CompetitionRevision = GetComponent<GameSession>().Level.CompetitionRevision;
        }

        void FixedUpdate()
        {
            if (gameManager && gameManager.State == GameState.Running && gameManager.GameplayEnabled)
                ElapsedTime += Time.fixedDeltaTime;
        }

        void OnDestroy() { if (gameManager) gameManager.AttemptResetting -= Restart; }
    }
}
