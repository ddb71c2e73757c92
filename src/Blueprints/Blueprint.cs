using System;

namespace Battleship.Blueprints
{
    /// <summary>
    /// A piece of a ship's plans; the first four characters of the id name the ship. Equal by id.
    /// </summary>
    [Serializable]
    public class Blueprint
    {
        public string id;
        public int points;
        public int cost;

        public override bool Equals(object obj)
        {
            Blueprint other = obj as Blueprint;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }
}
