using System.Collections.Generic;
using Battleship.Blueprints;
using Battleship.Data.Descriptor;
using Battleship.GameSparks;
using Battleship.Missions;
using Battleship.Ranks;
using GameSparks.Api.Responses;
using MGS;
using MGS.Debugging;
using MGS.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Battleship.Data
{
    [System.Serializable]
    public class User
    {
        [SerializeField]
        public string m_Id;

        [SerializeField]
        private int m_Stars;

        [SerializeField]
        private int m_BlueprintPoints;

        [SerializeField]
        private Stats m_Stats;

        [SerializeField]
        private string m_Missions;

        [SerializeField]
        private List<Blueprint> m_Blueprints;

        public Sprite picture { get; private set; }

        [SerializeField]
        private string m_EquipedCommanderId;

        [SerializeField]
        private string m_EquipedArenaId;

        [SerializeField]
        private Settings m_GameSettings;

        internal void SetPicture(Sprite sprite)
        {
            picture = sprite;
        }

        public int stars
        {
            get { return m_Stars; }
            set { m_Stars = value; }
        }

        /// <summary>
        /// Computed from stars on every read and never stored.
        /// </summary>
        public int rank
        {
            get { return RankSystem.GetRankFromStars(m_Stars); }
        }
        /// <summary>
        /// The attribute lets Json.NET write this value through the private setter when
        /// deserializing.
        /// </summary>
        [JsonProperty]
        public int blueprintPoints
        {
            get { return m_BlueprintPoints; }
            private set { m_BlueprintPoints = value; }
        }

        public Stats stats
        {
            get { return m_Stats; }
            set { m_Stats = value; }
        }

        public string missions
        {
            get { return m_Missions; }
            set { m_Missions = value; }
        }

        [JsonProperty]
        public List<Blueprint> blueprints
        {
            get { return m_Blueprints; }
            private set { m_Blueprints = value; }
        }

        public string equipedCommanderId
        {
            get { return m_EquipedCommanderId; }
            set { m_EquipedCommanderId = value; }
        }

        public string equipedArenaId
        {
            get { return m_EquipedArenaId; }
            set { m_EquipedArenaId = value; }
        }

        public Settings gameSettings
        {
            get { return m_GameSettings; }
            set { m_GameSettings = value; }
        }

        /// <summary>
        /// Raised whenever settings are replaced: by UpdateUser (with or without a save) and by
        /// SetGameSettings.
        /// </summary>
        public event System.Action OnSettingsChanged;

        public void Init()
        {
            _LoadLocalSave();
        }

        /// <summary>
        /// If a saved profile exists, it is deserialized into a temporary User and copied field by
        /// field through UpdateUser. If there is no saved string, UpdateUser(null) takes the
        /// first-run path.
        /// </summary>
        private void _LoadLocalSave()
        {
            string save = PlayerPrefs.GetString("user_save", null);

            if(!string.IsNullOrEmpty(save))
            {
                var u = JsonConvert.DeserializeObject<User>(
                    save,
                    new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.None
                    });

                UpdateUser(u);
            }
            else
            {
                M.Log("User", "user_save string was empty!");
                UpdateUser(null);
            }
        }

        /// <summary>
        /// Creates the slot for this game mode the first time it is asked for, so callers always
        /// get a usable UserStats. The mode's int value must fall within Stats' slots.
        /// </summary>
        public UserStats GetStats(EGameMode gameMode)
        {
            if(m_Stats[(int)gameMode] == null)
            {
                m_Stats[(int)gameMode] = new UserStats();
            }
            return m_Stats[(int)gameMode];
        }

        public int GetStatHighest(UserStats.EUserStat stat)
        {
            return m_Stats.GetHighest(stat);
        }

        public int GetStatLowest(UserStats.EUserStat stat)
        {
            return m_Stats.GetLowest(stat);
        }

        public int GetStatTotal(UserStats.EUserStat stat)
        {
            return m_Stats.GetTotal(stat);
        }

        /// <summary>
        /// Serializes the whole object with TypeNameHandling.Auto, stores it under the same
        /// PlayerPrefs key that Init reads, and sends the same string to the server.
        /// </summary>
        public void Save()
        {
            var s = JsonConvert.SerializeObject(this,
                Formatting.None,
                new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
            
            M.Log("User", "Save: " + s);

            PlayerPrefs.SetString("user_save", s);

            GSMisc.SaveUserGS(s);
        }

        /// <summary>
        /// Produces the same JSON as Save, but does not store or send it.
        /// </summary>
        public string GetSave()
        {
            return JsonConvert.SerializeObject(this, Formatting.None,
                new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
        }

        /// <summary>
        /// Rebuilds Stats when it is missing, has no slots, or slot 0 is empty, and gives every
        /// slot an empty UserStats. Existing stats are left untouched.
        /// </summary>
        private void _CreateStats()
        {
            if(m_Stats == null || m_Stats.Length == 0 || m_Stats[0] == null)
            {
                m_Stats = new Stats();

                // One per game mode slot of Stats.UserStats.
                for(int i = 0; i < m_Stats.Length; i++)
                {
                    m_Stats[i] = new UserStats();
                }
            }
        }
        
        public void IncrementStars(int s)
        {
            M.Log("User", "IncrementStars: " + m_Stars + " " + s);
            m_Stars += s;
        }

        /// <summary>
        /// Copies a loaded profile into this instance. Settings listeners are notified before stats
        /// are checked and missions are loaded.
        /// </summary>
        public void UpdateUser(User save)
        {
            M.LogF("User", "UpdateUser {0}", save != null);

            if(save != null)
            {
                m_Stars = save.stars;
                m_BlueprintPoints = save.blueprintPoints;
                m_Blueprints = save.blueprints;
                m_Stats = save.stats;
                m_EquipedCommanderId = save.equipedCommanderId;
                m_EquipedArenaId = save.equipedArenaId;
                m_GameSettings = save.gameSettings;

                if(OnSettingsChanged != null)
                {
                    OnSettingsChanged();
                }

                // An older or partial save may lack stats, so they are created here before
                // anything reads them.
                if(m_Stats == null || m_Stats[0] == null)
                {
                    M.Log("User", "Stats null - calling _CreateStats()");
                    _CreateStats();
                }

                // The save's missions string goes to MissionSystem rather than into m_Missions;
                // m_Missions is set through UpdateMissions.
                MissionSystem.Instance.LoadMissions(save.missions);
            }
            else if(stats == null && m_Missions == null)
            {
                // Reached only when no save was given and this instance has neither stats nor
                // missions yet. If stats already exist, a null save changes nothing except making
                // sure the blueprint list exists.
                M.Log("User", "first run of the game");

                _CreateStats();

                // Default commander, default arena, and both audio toggles on.
                m_EquipedCommanderId = "ENG";
                m_EquipedArenaId = "StraitofGibraltar";
                m_GameSettings = new Settings(
                    true,           //music
                    true            //sfx
                );

                if(OnSettingsChanged != null)
                {
                    OnSettingsChanged();
                }

                MissionSystem.Instance.LoadMissions(null);
            }

            // Runs on every path, so the blueprint methods can always rely on a non-null list.
            if(m_Blueprints == null)
            {
                m_Blueprints = new List<Blueprint>();
            }
        }

        private bool _UserHasLocalSave()
        {
            string save = PlayerPrefs.GetString("user_save", null);

            return save != null;
        }

        /// <summary>
        /// This and the next three setters each save straight away, so every change is written to
        /// PlayerPrefs and the server.
        /// </summary>
        public void SetEquipedCommander(string id)
        {
            m_EquipedCommanderId = id;
            Save();
        }

        public void SetEquipedArena(string id)
        {
            m_EquipedArenaId = id;
            Save();
        }

        /// <summary>
        /// Listeners are told about the change before the save happens.
        /// </summary>
        public void SetGameSettings(Settings settings)
        {
            m_GameSettings = settings;

            if(OnSettingsChanged != null)
            {
                OnSettingsChanged();
            }

            Save();
        }

        public void UpdateMissions(string json)
        {
            m_Missions = json;
            Save();
        }

        /// <summary>
        /// Rewards each blueprint in order and always returns null. Blueprints the player already
        /// owns turn into points.
        /// </summary>
        public object RewardBlueprintPieces(List<Blueprint> blueprints)
        {
            M.Log("User", "RewardBlueprintPieces: " + m_Blueprints.Count);

            for(int i = 0; i < blueprints.Count; i++)
            {
                _RewardBlueprint(blueprints[i]);
            }

            return null;
        }

        /// <summary>
        /// Ownership is checked by id. A blueprint already owned adds its points to the balance; a
        /// new one is added to the list. The unlock check afterwards is only logged.
        /// </summary>
        private void _RewardBlueprint(Blueprint bp)
        {
            if(_PlayerHasBlueprint(bp.id))
            {
                M.Log("User", "GiveBlueprints: " + bp.id + " is duplicated.");
                //add pieces
                m_BlueprintPoints += bp.points;
            }
            else
            {
                M.Log("User", "GiveBlueprints: " + bp.id + " added to list of blueprints.");
                //add bp
                m_Blueprints.Add(bp);

                bool unlocked = _IsShipUnlocked(bp);
                M.Log("User", "Is ship unlocked: " + bp.id + " " + unlocked);
            }
        }

        /// <summary>
        /// Treats the first four characters of the blueprint id as the ship id, so ids shorter than
        /// four characters make Substring throw. The ship counts as unlocked only when every
        /// blueprint for that ship is in the list, compared with List.Contains.
        /// </summary>
        private bool _IsShipUnlocked(Blueprint blueprint)
        {
            string shipId = blueprint.id.Substring(0, 4);
            Blueprint[] shipBlueprints = BlueprintSystem.GetShipBlueprints(shipId);

            foreach(var bp in shipBlueprints)
            {
                if(!m_Blueprints.Contains(bp))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Buying needs enough points and a blueprint not already owned. For example, 10 points and
        /// a cost of 4 leave 6. The reward then takes the "new blueprint" path because ownership
        /// was checked first.
        /// </summary>
        public bool BuyBlueprint(Blueprint bp)
        {
            if(m_BlueprintPoints >= bp.cost && !_PlayerHasBlueprint(bp.id))
            {
                m_BlueprintPoints -= bp.cost;
                _RewardBlueprint(bp);

                return true;
            }

            return false;
        }

        private bool _PlayerHasBlueprint(string bpId)
        {
            foreach(var bp in m_Blueprints)
            {
                if(bp.id == bpId)
                {
                    return true;
                }
            }

            return false;
        }

        public string Print()
        {
            return string.Format("stars: {0} stats: {1}",
                m_Stars,
                m_Stats.ToString()
                );
        }
    }
}
