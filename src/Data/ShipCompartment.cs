/*
 * One cell of a ship. Its id is a coordinate relative to the ship, and it has a descriptor and a
 * hit state. The state is held twice: as an enum for code and as a string that gets serialized.
 * After loading, Resolve must be called to parse the string back into the enum and attach the
 * owning ship; until then both GetGridCoord overloads throw.
 */
using System;
using Battleship.Data.Descriptor;
using Newtonsoft.Json;
using UnityEngine;

namespace Battleship.Data
{
    [Serializable]
    public class ShipCompartment
    {
        public enum State
        {
            INTACT,
            HIT,
            RADAR
        }

        [SerializeField]
        private Coord m_Id;

        [SerializeField]
        private ShipCompartmentDesc m_Descriptor;

        [NonSerialized]
        private Ship m_Ship;

        [NonSerialized]
        private State m_EState;

        [SerializeField]
        private string m_State = State.INTACT.ToString();

        public ShipCompartment()
        {

        }

        /// <summary>
        /// Copies id, descriptor and state, but not the owning ship, so the copy still needs
        /// Resolve before it can give grid coordinates.
        /// </summary>
        public ShipCompartment(ShipCompartment copy)
        {
            id = copy.id;
            descriptor = copy.descriptor;
            state = copy.state;
        }

        public Coord id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public ShipCompartmentDesc descriptor
        {
            get { return m_Descriptor; }
            set { m_Descriptor = value; }
        }

        public State state
        {
            get { return m_EState; }
            // Writes the string first and then the enum, so the serialized form always matches the
            // enum that code reads.
            set
            {
                m_State = value.ToString();
                m_EState = value;
            }
        }

        [JsonIgnore]
        public Ship ship
        {
            get { return m_Ship; }
        }

        public bool IsHit()
        {
            return state == State.HIT;
        }

        public Coord GetGridCoord()
        {
            if(m_Ship == null)
            {
                throw new Exception("ShipCompartment not assigned to a Ship");
            }

            // Works out the board position by combining the ship's location and rotation with the
            // local id through Coord's operators.
            return m_Ship.location + m_Ship.rotation * m_Id;
        }

        /// <summary>
        /// Uses the caller's location and rotation instead of the ship's, for example to test a
        /// placement that hasn't been made yet. It still requires an owning ship.
        /// </summary>
        public Coord GetGridCoord(Coord location, Coord.Rotation rotation)
        {
            if(m_Ship == null)
            {
                throw new Exception("ShipCompartment not assigned to a Ship");
            }

            return location + rotation * m_Id;
        }

        /// <summary>
        /// Parses the serialized state back into the enum and stores the owner. Call it once after
        /// deserialization and before GetGridCoord.
        /// </summary>
        public void Resolve(Ship ship)
        {
            m_EState = Utils.ParseEnum<State>(m_State);
            m_Ship = ship;
        }
    }
}
