using UnityEngine;

namespace EldaVel
{
    [DefaultExecutionOrder(-100)]
    public sealed class KillZone : GameplayActor
    {
        private void FixedUpdate()
        {
            // Only animation runs here; these hazards never move.
            if(!CanMove)return;
            // Animation does not move, bubble, or alter collision and therefore remains safe while waiting.
            float step=Time.fixedDeltaTime;elapsedTime+=step;UpdateAnimation(step);
        }
    }
}
