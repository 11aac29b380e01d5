/*
 * Holds the input-prompt sprites and picks one for a binding path. For Xbox-style prompts the
 * face-button sprite is chosen by path suffix; in every other case the generic navigation sprite
 * is used.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class InputPromptIcons : ScriptableObject
    {
        public Sprite keyboardBack, controllerNavigation, south, east, west, north;

        public Sprite For(string path, bool xbox)
        {
            // For non-Xbox prompts the path is ignored entirely.
            if (!xbox) return controllerNavigation;
            if (path.EndsWith("/buttonSouth")) return south;
            if (path.EndsWith("/buttonEast")) return east;
            if (path.EndsWith("/buttonWest")) return west;
            if (path.EndsWith("/buttonNorth")) return north;
            return controllerNavigation;
        }
    }
}
