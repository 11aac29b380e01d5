using UnityEngine;
using UnityEngine.InputSystem;

namespace EldaVel
{
    /// <summary>Shortens the pad hat to 16 bits before its state is blittable.</summary>
    public static class MacXboxDpadFix
    {
        /// <summary>
        /// BeforeSceneLoad registers the override before any scene code can create or read the
        /// device.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Register() => InputSystem.RegisterLayoutOverride(
            @"{
                ""name"": ""EldaVelMacXboxDpadFix"",
                ""extend"": ""XboxGamepadMacOSNative"",
                ""controls"": [{ ""name"": ""dpad"", ""sizeInBits"": 16 }]
            }");
    }
}
