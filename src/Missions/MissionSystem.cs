using System.Collections.Generic;
using Battleship.Data;
using MGS.Debugging;
using Newtonsoft.Json;
using UnityEngine;

namespace Battleship.Missions
{
    /// <summary>
    /// Keeps the user's current missions, one per slot, drawn in order from the definitions file.
    /// </summary>
    public class MissionSystem
    {
        private const string TAG = "Missions.MissionSystem";
        private const int SLOTS = 3;

        private static MissionSystem s_Instance;

        public static MissionSystem Instance
        {
            get
            {
                if(s_Instance == null)
                {
                    s_Instance = new MissionSystem();
                }
                return s_Instance;
            }
        }

        private List<Mission> m_Definitions;
        private List<Mission> m_Missions = new List<Mission>();

        private MissionSystem()
        {
            m_Definitions = JsonConvert.DeserializeObject<List<Mission>>(Resources.Load<TextAsset>("Data/Missions").text);
        }

        /// <summary>
        /// Null starts the first definitions; a saved JSON restores the missions and progress.
        /// </summary>
        public void LoadMissions(string json)
        {
            if(string.IsNullOrEmpty(json))
            {
                m_Missions = new List<Mission>();
                for(int i = 0; i < SLOTS; i++)
                {
                    m_Missions.Add(m_Definitions[i].Copy());
                }
            }
            else
            {
                m_Missions = JsonConvert.DeserializeObject<List<Mission>>(json);
            }

            M.Log(TAG, "LoadMissions: " + m_Missions.Count);
        }

        public List<Mission> GetMissions()
        {
            return new List<Mission>(m_Missions);
        }

        /// <summary>
        /// Adds the match's progress; a completed mission pays its stars and its slot takes the
        /// next definition.
        /// </summary>
        public void FinishedGame(Game game, GamePlayer player)
        {
            for(int i = 0; i < m_Missions.Count; i++)
            {
                Mission mission = m_Missions[i];
                mission.progress = Mathf.Min(mission.progress + player.missionStats[mission], mission.target);

                if(mission.IsCompleted)
                {
                    M.Log(TAG, "Completed " + mission.key);
                    player.User.IncrementStars(mission.starsReward);
                    m_Missions[i] = _NextDefinition();
                }
            }

            player.User.UpdateMissions(JsonConvert.SerializeObject(m_Missions));
        }

        /// <summary>
        /// The first definition after the latest one in use that no slot holds, wrapping around.
        /// </summary>
        private Mission _NextDefinition()
        {
            int latest = -1;
            foreach(Mission mission in m_Missions)
            {
                latest = Mathf.Max(latest, m_Definitions.FindIndex(d => d.key == mission.key));
            }

            for(int i = 1; i <= m_Definitions.Count; i++)
            {
                Mission next = m_Definitions[(latest + i) % m_Definitions.Count];
                if(!m_Missions.Exists(m => m.key == next.key))
                {
                    return next.Copy();
                }
            }

            return null;
        }
    }
}
