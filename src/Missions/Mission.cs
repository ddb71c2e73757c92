using System;
using Battleship.Data;
using Newtonsoft.Json;

namespace Battleship.Missions
{
    /// <summary>
    /// A goal on one user stat; the description term is a format taking the target.
    /// </summary>
    [Serializable]
    public class Mission
    {
        public string key;
        public string descriptionTerm;
        public UserStats.EUserStat stat;
        public int target;
        public int starsReward;
        public int progress;

        [JsonIgnore]
        public string description
        {
            get { return string.Format(Utils.GetTranslation(descriptionTerm), target); }
        }

        [JsonIgnore]
        public bool IsCompleted
        {
            get { return progress >= target; }
        }

        public Mission Copy()
        {
            return (Mission)MemberwiseClone();
        }
    }
}
