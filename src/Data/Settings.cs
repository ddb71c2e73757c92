/*
 * A serializable pair of audio toggles: music on or off, and sound effects on or off.
 */
using System;

namespace Battleship.Data
{
    [Serializable]
    public struct Settings
    {
        public bool music;
        public bool sfx;

        public Settings(bool m, bool s)
        {
            music = m; sfx = s;
        }
    }
}
