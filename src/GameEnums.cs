/*
 * Declares two enums, one naming sound cues and one naming game states; members take implicit
 * integer values from zero, in declaration order.
 */
namespace EldaVel
{
    public enum GameSound
    {
        Jump,
        WallJump,
        Dash,
        Land,
        Death,
        Finish,
        Secret,
        Pause,
        Resume,
        Menu,
        DashReady,
        PitLaunch,
        Projectile,
        FallingSpike,
        PersonalBest
    }

    public enum GameState
    {
        Menu,
        Ready,
        Running,
        Paused,
        Dead,
        Completed,
        Secret,
        Loading
    }
}
