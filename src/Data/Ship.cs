using System;
using System.Collections.Generic;

namespace Battleship.Data
{
    /// <summary>
    /// A ship of a fleet: where it lies, how it is turned, and its compartments.
    /// </summary>
    [Serializable]
    public class Ship
    {
        public string id;
        public Coord location;
        public Coord.Rotation rotation;
        public List<ShipCompartment> Compartments = new List<ShipCompartment>();

        public bool IsSunk()
        {
            return Compartments.TrueForAll(c => c.IsHit());
        }
    }
}
