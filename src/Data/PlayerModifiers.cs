using System;

namespace Battleship.Data
{
    /// <summary>
    /// One player's chosen arena, fleet and commander, each by id.
    /// </summary>
    [Serializable]
    public struct PlayerModifiers
    {
        public string arenaDesc;
        public string fleetDesc;
        public string commanderId;
    }
}
