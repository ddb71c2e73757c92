using System.Collections.Generic;
using Battleship.Data.Descriptor;
using Newtonsoft.Json;
using UnityEngine;

namespace Battleship.Data
{
    /// <summary>
    /// Reads the game's data files from Resources/Data.
    /// </summary>
    public static class DataStore
    {
        public static string[] ListPossibleArenas()
        {
            return _Load<string[]>("Data/Arenas");
        }

        public static string[] ListPossibleCommanders()
        {
            return _Load<string[]>("Data/Commanders");
        }

        /// <summary>
        /// id is an arena id, or an arena id plus "Classic" for its classic grid. The data gives
        /// one string per row (y), one char per cell (x): '.' is water, '#' blocked.
        /// </summary>
        public static ArenaDesc LoadArenaDesc(string id)
        {
            string[] rows = _Load<Dictionary<string, string[]>>("Data/ArenaDescs")[id];
            var arena = new ArenaDesc();
            arena.id = id;
            arena.width = rows[0].Length;
            arena.height = rows.Length;
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                {
                    if (rows[y][x] == '#')
                    {
                        arena.blocked.Add(new Coord(x, y));
                    }
                }
            }
            return arena;
        }

        /// <summary>
        /// Builds the ships of a fleet key (commander id, or id + "_CLA" in Classic), each
        /// compartment resolved to its ship; the ships are not placed yet.
        /// </summary>
        public static List<Ship> LoadFleet(string fleetKey)
        {
            var fleet = new List<Ship>();
            var ships = _Load<Dictionary<string, Dictionary<string, int[][]>>>("Data/Fleets")[fleetKey];
            foreach (var entry in ships)
            {
                var ship = new Ship();
                ship.id = entry.Key;
                foreach (int[] cell in entry.Value)
                {
                    var compartment = new ShipCompartment();
                    compartment.id = new Coord(cell[0], cell[1]);
                    compartment.descriptor = new ShipCompartmentDesc();
                    compartment.descriptor.id = compartment.id;
                    compartment.Resolve(ship);
                    ship.Compartments.Add(compartment);
                }
                fleet.Add(ship);
            }
            return fleet;
        }

        private static T _Load<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(Resources.Load<TextAsset>(path).text);
        }
    }
}
