using System;
using Battleship.Data;

namespace Battleship.Data.Descriptor
{
    /// <summary>
    /// A compartment as the fleet data gives it: its offset within the ship.
    /// </summary>
    [Serializable]
    public class ShipCompartmentDesc
    {
        public Coord id;
    }
}
