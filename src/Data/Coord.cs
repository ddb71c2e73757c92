using System;

namespace Battleship.Data
{
    /// <summary>
    /// A grid cell, or an offset from a ship's location.
    /// </summary>
    [Serializable]
    public struct Coord
    {
        /// <summary>
        /// Quarter turns; Rotation * Coord turns an offset by that many.
        /// </summary>
        public enum Rotation
        {
            R0,
            R90,
            R180,
            R270
        }

        public int x;
        public int y;

        public Coord(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Coord operator +(Coord a, Coord b)
        {
            return new Coord(a.x + b.x, a.y + b.y);
        }

        public static Coord operator *(Rotation r, Coord c)
        {
            switch (r)
            {
                case Rotation.R90: return new Coord(-c.y, c.x);
                case Rotation.R180: return new Coord(-c.x, -c.y);
                case Rotation.R270: return new Coord(c.y, -c.x);
                default: return c;
            }
        }
    }
}
