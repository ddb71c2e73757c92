using System;
using System.Collections.Generic;
using Battleship.Data;

namespace Battleship.Data.Descriptor
{
    /// <summary>
    /// An arena's grid: its size and the cells no ship may occupy.
    /// </summary>
    [Serializable]
    public class ArenaDesc
    {
        public string id;
        public int width;
        public int height;
        public List<Coord> blocked = new List<Coord>();

        /// <summary>
        /// True for a cell inside the grid that is not blocked.
        /// </summary>
        public bool IsFree(Coord c)
        {
            return c.x >= 0 && c.y >= 0 && c.x < width && c.y < height && !blocked.Contains(c);
        }
    }
}
