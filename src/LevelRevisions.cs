/*
 * Maps level ids to revision numbers using an asset loaded from Resources under the name
 * LevelRevisions and cached in a static field. The cache is cleared at subsystem registration, so
 * each play session loads the asset again.
 */
using System;
using UnityEngine;

namespace EldaVel
{
    [CreateAssetMenu(menuName = "EldaVel/Level Revisions")] public sealed class LevelRevisions : ScriptableObject
    {
        [Serializable] public sealed class Entry { public string levelId; [Min(1)] public int revision = 1; }
        public Entry[] levels = Array.Empty<Entry>();
        static LevelRevisions catalog;
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)] static void ResetCache() => catalog = null;
        // Missing catalog or entries default to revision 1.
        public static int Current(string levelId)
        {
            if (!catalog) catalog = Resources.Load<LevelRevisions>("LevelRevisions");
            // With duplicate ids, Array.Find returns the first match.
            Entry e = catalog ? Array.Find(catalog.levels, item => item.levelId == levelId) : null;
            // Stored revisions below 1 are raised to 1, matching the default for unknown ids.
            return e != null ? Mathf.Max(1, e.revision) : 1;
        }
    }
}
