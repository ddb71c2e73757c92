/*
 * Game creates one GamePlayer per side, and PlaceFleet runs then to lay the loaded fleet on the
 * arena. During play, Game.ExecuteAction sends each single shot to RecordShot on the shooter,
 * which marks the opponent's compartment as hit and raises the shooter's counters. GetResultStat
 * derives every row of the results table from those three counters.
 */
using System;
using System.Collections.Generic;
using Battleship.Data.Descriptor;
using Battleship.GameLogic.Player;
using Battleship.Missions;
using Battleship.View;

namespace Battleship.Data
{
    /// <summary>
    /// One side of a match. The public fields are what goes to the server as the player's JSON;
    /// the properties stay local.
    /// </summary>
    [Serializable]
    public class GamePlayer
    {
        public string playerId;
        public string playerdisplayName;
        public string commanderId;
        public string ArenaDescId;
        public List<Ship> Fleet;

        public User User { get; set; }
        public PlayerLogic Logic { get; set; }
        public MissionStats missionStats { get; set; }

        private PlayerBanner[] m_Banners;
        /// <summary>
        /// Results counters; only RecordShot raises them and nothing here resets them.
        /// </summary>
        private int m_ShotsFired;
        private int m_Hits;
        private int m_ShipsSunk;

        public void SetUIPlayerBanners(PlayerBanner[] banners)
        {
            m_Banners = banners;
        }

        /// <summary>
        /// Puts every ship at a random valid spot: inside the grid, off blocked cells, not on
        /// another ship.
        /// </summary>
        public void PlaceFleet(ArenaDesc arena)
        {
            // Grid cells of ships already placed; later ships avoid them, so the fleet's order
            // decides which ship picks first.
            var taken = new List<Coord>();
            foreach (Ship ship in Fleet)
            {
                // Every anchor cell and rotation pair where the whole ship fits; on a 10 by 10
                // arena each ship checks 100 cells times the number of rotations.
                var spots = new List<KeyValuePair<Coord, Coord.Rotation>>();
                for (int y = 0; y < arena.height; y++)
                {
                    for (int x = 0; x < arena.width; x++)
                    {
                        foreach (Coord.Rotation r in Enum.GetValues(typeof(Coord.Rotation)))
                        {
                            var location = new Coord(x, y);
                            // Each compartment's cell, taken from this anchor and rotation, must
                            // be free in the arena and not used by an earlier ship.
                            if (ship.Compartments.TrueForAll(c => arena.IsFree(c.GetGridCoord(location, r)) && !taken.Contains(c.GetGridCoord(location, r))))
                            {
                                spots.Add(new KeyValuePair<Coord, Coord.Rotation>(location, r));
                            }
                        }
                    }
                }

                // The int Random.Range excludes its maximum, so any index from 0 to Count - 1 can
                // be chosen; with no fitting spot the list is empty and indexing it throws.
                var spot = spots[UnityEngine.Random.Range(0, spots.Count)];
                ship.location = spot.Key;
                ship.rotation = spot.Value;
                // Location and rotation are set first; the cells are then read with the
                // parameterless GetGridCoord, the same form RecordShot compares against.
                foreach (ShipCompartment c in ship.Compartments)
                {
                    taken.Add(c.GetGridCoord());
                }
            }
        }

        /// <summary>
        /// Counts a shot of this player at the opponent's grid; a compartment there is hit.
        /// </summary>
        internal void RecordShot(GamePlayer opponent, Coord target)
        {
            // Every call counts as a shot, whether it hits or misses.
            m_ShotsFired++;
            foreach (Ship ship in opponent.Fleet)
            {
                // Only a compartment not yet hit on the target matches, so a repeat shot at a hit
                // cell counts as a miss; the first matching ship ends the search.
                ShipCompartment c = ship.Compartments.Find(comp => !comp.IsHit() && comp.GetGridCoord().Equals(target));
                if (c != null)
                {
                    c.state = ShipCompartment.State.HIT;
                    m_Hits++;
                    // The check runs right after a fresh hit, and later shots cannot hit the same
                    // compartment again, so each ship is counted sunk at most once.
                    m_ShipsSunk += ship.IsSunk() ? 1 : 0;
                    return;
                }
            }
        }

        public int GetResultStat(EResultStats stat)
        {
            switch (stat)
            {
                case EResultStats.ShotsFired: return m_ShotsFired;
                case EResultStats.Hits: return m_Hits;
                // Example with 10 shots, 4 hits and 1 ship sunk: 6 misses, accuracy 4 * 100 / 10 =
                // 40 (integer division rounds down, so 2 of 3 gives 66), and a score of 400 + 500
                // = 900.
                case EResultStats.Misses: return m_ShotsFired - m_Hits;
                case EResultStats.Accuracy: return m_ShotsFired > 0 ? m_Hits * 100 / m_ShotsFired : 0;
                case EResultStats.ShipsSunk: return m_ShipsSunk;
                case EResultStats.Score: return m_Hits * 100 + m_ShipsSunk * 500;
                default: return 0;
            }
        }
    }
}
