using UnityEngine;

namespace EldaVel
{
    /// <summary>Marker for portal scale/animation. Completion is owned by the central game state component.</summary>
    public sealed class ExitGate:MonoBehaviour{public bool secret;}
}
