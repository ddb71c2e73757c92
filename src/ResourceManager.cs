/*
 * Loads sprites by name from fixed folders under Resources, one folder per kind of picture. The
 * name is appended to the path as given, so callers add suffixes such as _BASE themselves, and a
 * missing asset gives null.
 */
using UnityEngine;

namespace Battleship
{
    public static class ResourceManager
    {
        public static Sprite LoadCommanderTexture(string name)
        {
            return Resources.Load<Sprite>("Textures/Commanders/" + name);
        }

        public static Sprite LoadBadgeTexture(string name)
        {
            return Resources.Load<Sprite>("Textures/Badges/" + name);
        }

        public static Sprite LoadArenaTexture(string name)
        {
            return Resources.Load<Sprite>("Textures/Arenas/" + name);
        }

        public static Sprite LoadBackgroundTexture(string name)
        {
            return Resources.Load<Sprite>("Textures/Backgrounds/" + name);
        }
    }
}
