/*
 * Records the object's position after each physics step and moves a child camera target between
 * the last two records during Update, so tracking follows a smoothed path. Both records and the
 * target snap to the current position whenever the GameManager is not running with gameplay
 * enabled, and on restart, state change or disable. The execution order of 250 makes this Update
 * run after scripts with the default order.
 */
using UnityEngine;
#pragma warning disable SP0001, SP0002, SP0003

namespace EldaVel
{
    /// <summary>Interpolates a moving rigidbody between fixed-physics snapshots for display and camera tracking.</summary>
    [DefaultExecutionOrder(250)]
    [DisallowMultipleComponent]
    public sealed class FixedStepVisualMotion : MonoBehaviour
    {
        Vector3 previousPosition;
        Vector3 currentPosition;
        GameManager manager;

        public Transform CameraTarget { get; private set; }

        public Vector3 Offset
        {
            get
            {
                if (!isActiveAndEnabled) return Vector3.zero;
                // Gives how far the smoothed target trails or leads the actual body, or zero while
                // disabled.
                return CameraTarget.position - transform.position;
            }
        }

        void Awake()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Returns early if a target already exists, so calling this before Awake does not
            // create a second child.
            if (CameraTarget) return;
            CameraTarget = new GameObject("Camera Target (smoothed)").transform;
            CameraTarget.SetParent(transform, false);
            SnapToCurrentPosition();
        }

        void OnEnable()
        {
            Subscribe();
        }

        void Start()
        {
            Subscribe();
        }

        void Subscribe()
        {
            if (manager || !GameManager.Instance) return;
            manager = GameManager.Instance;
            manager.AttemptRestarted += SnapToCurrentPosition;
            manager.StateChanged += HandleState;
        }

        void FixedUpdate()
        {
            previousPosition = currentPosition;
            currentPosition = transform.position;
        }

        void Update()
        {
            if (!manager) Subscribe();

            if (!manager || manager.State != GameState.Running || !manager.GameplayEnabled)
            {
                SnapToCurrentPosition();
                return;
            }

            // Without this snap, a position changed outside FixedUpdate, such as a teleport, would
            // be blended from the old spot.
            if (transform.position != currentPosition)
                SnapToCurrentPosition();
            // Alpha is the fraction of the current fixed step already elapsed. With fixedDeltaTime
            // .02 and rendering .005 seconds past the last fixed time, alpha is .25, so the target
            // sits a quarter of the way from the previous record to the current one.
            float alpha = Mathf.Clamp01((float)((Time.timeAsDouble - Time.fixedTimeAsDouble) / Time.fixedDeltaTime));
            CameraTarget.position = Vector3.Lerp(previousPosition, currentPosition, alpha);
        }

        public void SnapToCurrentPosition()
        {
            previousPosition = currentPosition = transform.position;
            if (CameraTarget) CameraTarget.position = currentPosition;
        }

        void HandleState(GameState state)
        {
            if (state != GameState.Running) SnapToCurrentPosition();
        }

        void OnDisable()
        {
            if (manager)
            {
                manager.AttemptRestarted -= SnapToCurrentPosition;
                manager.StateChanged -= HandleState;
            }
            manager = null;
            SnapToCurrentPosition();
        }

        void OnDestroy()
        {
            if (CameraTarget) Destroy(CameraTarget.gameObject);
        }
    }
}
