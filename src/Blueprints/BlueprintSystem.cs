/*
 * Loads the blueprint list from Resources/Data/Blueprints on the first request and keeps it, then
 * returns the entries whose id begins with the given ship id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Battleship.Blueprints
{
    public static class BlueprintSystem
    {
        private static List<Blueprint> s_Blueprints;

        public static Blueprint[] GetShipBlueprints(string shipId)
        {
            if(s_Blueprints == null)
            {
                s_Blueprints = JsonConvert.DeserializeObject<List<Blueprint>>(Resources.Load<TextAsset>("Data/Blueprints").text);
            }

            // The comparison is ordinal, so an empty ship id matches every entry.
            return s_Blueprints.FindAll(bp => bp.id.StartsWith(shipId, StringComparison.Ordinal)).ToArray();
        }
    }
}
