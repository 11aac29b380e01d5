using UnityEngine;
using UnityEngine.InputSystem;

namespace EldaVel
{
    // Curves pointer positions to match the CRT screen effect when it is enabled in the
    // player's preferences. Only the pointer's processing is curved; nothing is drawn here.
    public sealed class CRTPointerProcessor : InputProcessor<Vector2>
    {
        /// <summary>
        /// Registered before the first scene loads so bindings that name "crtPointer" resolve when
        /// their actions are first enabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Register() => InputSystem.RegisterProcessor<CRTPointerProcessor>("crtPointer");

        public override Vector2 Process(Vector2 value, InputControl control)
        {
            // Any missing link in the session chain leaves the pointer uncurved instead of
            // throwing.
            var preferences = GameSession.Instance?.Settings?.Preferences;
            if (preferences == null || !preferences.crtEnabled)
                return value;

            return Map(value, new Vector2(Screen.width, Screen.height), preferences.crtCurvature);
        }

        /// <summary>
        /// Maps a pixel to [-1,1], bulges each axis by the square of the other, and maps back.
        /// Example: curvature .1 on 1000x1000, pixel (1000,1000) maps to normalized (1,1), warped
        /// (1.1,1.1), result (1050,1050).
        /// </summary>
        public static Vector2 Map(Vector2 pixel, Vector2 size, float curvature)
        {
            // A zero-sized screen would divide by zero, so the input is returned unchanged.
            if (size.x <= 0 || size.y <= 0) return pixel;
            var normalized = new Vector2(pixel.x / size.x, pixel.y / size.y) * 2 - Vector2.one;
            var warped = new Vector2(
                normalized.x * (1 + curvature * normalized.y * normalized.y),
                normalized.y * (1 + curvature * normalized.x * normalized.x));
            return Vector2.Scale((warped + Vector2.one) * 0.5f, size);
        }
    }
}
