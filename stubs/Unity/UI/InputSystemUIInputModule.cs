// Stand-in for the Input System's UI input module (UnityEngine.InputSystem.UI), not the real one: submit and navigation from actions; no cancel handling or pointer raycasting.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        MoveDirection lastMove = MoveDirection.None;
        float nextMoveTime;

        public InputActionAsset actionsAsset { get; set; }
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public float moveRepeatDelay { get; set; } = 0.5f;
        public float moveRepeatRate { get; set; } = 0.1f;
        /// <summary>
        /// Only stored: with no pointer handling here nothing reads it, whereas the Input System's
        /// module clears the selection when a click hits no UI and this is true.
        /// </summary>
        public bool deselectOnBackgroundClick { get; set; } = true;

        static InputAction Live(InputActionReference reference) => reference && reference.action != null && reference.action.enabled ? reference.action : null;

        protected override void OnDisable() { base.OnDisable(); lastMove = MoveDirection.None; }

        public override void Process()
        {
            EventSystem system = eventSystem;
            if (!system) return;
            ProcessMove(system);
            InputAction action = Live(submit);
            if (action != null && action.WasPerformedThisFrame() && system.currentSelectedGameObject)
                EventSystem.Send<ISubmitHandler>(system.currentSelectedGameObject, h => h.OnSubmit(new BaseEventData(system)));
        }

        // First move at once, the next after moveRepeatDelay, then every moveRepeatRate while held (unscaled time).
        void ProcessMove(EventSystem system)
        {
            InputAction action = Live(move);
            Vector2 vector = action != null ? action.ReadValue<Vector2>() : Vector2.zero;
            MoveDirection direction = vector.sqrMagnitude < 0.36f ? MoveDirection.None
                : Mathf.Abs(vector.x) > Mathf.Abs(vector.y) ? (vector.x > 0 ? MoveDirection.Right : MoveDirection.Left)
                : (vector.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            float now = Time.unscaledTime;
            if (direction == MoveDirection.None) { lastMove = direction; return; }
            if (direction == lastMove && now < nextMoveTime) return;
            nextMoveTime = now + (direction == lastMove ? moveRepeatRate : moveRepeatDelay);
            lastMove = direction;
            GameObject selected = system.currentSelectedGameObject;
            if (!selected) return;
            AxisEventData data = new AxisEventData(system) { moveDir = direction };
            EventSystem.Send<IMoveHandler>(selected, h => h.OnMove(data));
        }
    }
}
