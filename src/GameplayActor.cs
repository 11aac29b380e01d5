/*
 * Keeps actors in step with attempt boundaries by listening to GameManager events rather than
 * being reset directly. OnEnable captures the authored pose once and subscribes; Start subscribes
 * again for actors enabled before GameManager.Instance existed. Subscribing syncs running with the
 * current state, and resets the actor if it missed a restart. CanMove gates subclass movement on
 * the Running state and enabled gameplay input, and subclasses step their animators through
 * UpdateAnimation.
 */
using System.Linq;
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Shared lifetime contract for actors whose transform must be returned
    /// exactly to its authored pose at every attempt boundary.
    /// </summary>
    public abstract class GameplayActor : MonoBehaviour
    {
        GameManager gameManager;
        /// <summary>
        /// -1 matches no AttemptNumber, which starts at 0 and only increases, so the first
        /// subscription always resets.
        /// </summary>
        int lastAttempt = -1;
        protected Vector3 origin;
        protected Quaternion initialRotation;
        protected double elapsedTime;
        Animator[] animators;
        bool initialized;
        bool running;
        protected bool CanMove =>
            isActiveAndEnabled && running && gameManager != null && gameManager.GameplayEnabled;

        protected virtual void OnEnable()
        {
            Initialize();
            SubscribeToGame();
        }

        protected virtual void Start() => SubscribeToGame();

        // Called from OnEnable; the authored pose is captured only once.
        public virtual void Initialize()
        {
            // The pose is captured once, so disable and enable cycles keep the first pose rather
            // than a moved one.
            if (initialized) return;
            initialized = true;
            origin = transform.position;
            initialRotation = transform.rotation;
            // Only this actor's own animators count; nested actors keep theirs.
            animators = GetComponentsInChildren<Animator>(true)
                .Where(animator => animator.enabled
                    && animator.runtimeAnimatorController != null
                    && animator.GetComponentInParent<GameplayActor>() == this)
                .ToArray();
            // See AttemptActor.Initialize: animation is stepped by the attempt clock,
            // never Unity's background animator.
            foreach (var animator in animators)
                if (animator.enabled && animator.runtimeAnimatorController != null)
                {
                    animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                    animator.enabled = false;
                }
        }

        void SubscribeToGame()
        {
            // Returns when already subscribed, which keeps handlers from being added twice, or
            // when no GameManager exists yet.
            if (gameManager != null || GameManager.Instance == null) return;
            gameManager = GameManager.Instance;
            gameManager.StateChanged += HandleStateChanged;
            gameManager.AttemptRestarted += HandleRestart;
            HandleStateChanged(gameManager.State);
            // Catches a restart raised while this actor was disabled or not yet subscribed.
            if (lastAttempt != gameManager.AttemptNumber) HandleRestart();
        }

        protected virtual void OnDisable()
        {
            if (gameManager != null)
            {
                gameManager.StateChanged -= HandleStateChanged;
                gameManager.AttemptRestarted -= HandleRestart;
            }
            // Cleared so the next OnEnable subscribes again.
            gameManager = null;
            running = false;
        }

        void HandleStateChanged(GameState state) => running = state == GameState.Running;

        void HandleRestart()
        {
            // Recording the number lets SubscribeToGame skip a reset for an attempt already
            // handled.
            lastAttempt = gameManager.AttemptNumber;
            ResetActor();
        }

        public virtual void ResetActor()
        {
            elapsedTime = 0;
            transform.SetPositionAndRotation(origin, initialRotation);
            foreach (var animator in animators)
                if (animator != null && animator.runtimeAnimatorController != null)
                {
                    animator.Rebind();
                    animator.Update(0);
                }
        }

        protected void UpdateAnimation(float deltaTime)
        {
            foreach (var animator in animators)
                if (animator != null && animator.gameObject.activeInHierarchy && animator.runtimeAnimatorController != null)
                    animator.Update(deltaTime);
        }
    }
}
