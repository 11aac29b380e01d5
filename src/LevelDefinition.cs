/*
 * Holds per-level settings as plain serialized fields. AudioManager, for example, reads
 * campaignIndex and musicWorldOverride to choose world music.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class LevelDefinition : MonoBehaviour
    {
        /// <summary>
        /// Computed on each read from levelId, so changing levelId changes this value too.
        /// </summary>
        public int CompetitionRevision => LevelRevisions.Current(levelId);
        public string levelId = "movement-lab";
        public string displayName = "Movement Lab";
        /// <summary>
        /// With no override, the default -1 makes AudioManager fall back to world 0 music.
        /// </summary>
        public int campaignIndex = -1;
        [Tooltip("-1 uses the campaign world's music. Otherwise choose a zero-based AudioLibrary worldMusic entry (SP1 uses 4).")]
        public int musicWorldOverride = -1;
        public Vector2 spawn = new Vector2(2f, 2f);
        public Color background = new Color(.16f, .32f, .41f);
        [Tooltip("Fallback death height in world coordinates. Keep this below all playable areas and your lowest kill zone; camera bounds do not change it.")]
        public float fallDeathY = -15f;
        [Tooltip("Disable for practice levels: the timer still runs, but times and ghost replays are not recorded or played back.")]
        public bool recordRuns = true;
        public bool startInMenu = true;
        public bool menuOnly;
    }
}
