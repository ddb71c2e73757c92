/*
 * Saves and loads the user's save JSON through the GameSparks "SaveData" and "LoadData" events.
 * Saving is skipped when not authenticated. Loading takes effect inside the response handler: it
 * replaces the app user's data, saves locally and reloads the main menu.
 */
using UnityEngine;
using System;
using System.Text;

using Newtonsoft.Json;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

using MGS;
using Battleship.Data;

namespace Battleship.GameSparks
{
    public static class GSMisc
    {
        public static void SaveUserGS(string userJson)
        {
            if (GS.Authenticated)
            {
                LogEventRequest request = new LogEventRequest();
                request.SetEventKey("SaveData");
                request.SetEventAttribute("save", userJson);
                request.Send((response) => {
                        MGS.Debugging.M.Log("GS.Misc", "saved user to GS.");
                    });
            }
            else
            {
                MGS.Debugging.M.Log("GS.Misc", "SaveUserGS NOT AUTH");
            }
        }

        /// <summary>
        /// Sends the current app user's save string.
        /// </summary>
        public static void SaveUserGS()
        {
            string userJson = AppController.Instance.User.GetSave();
            SaveUserGS(userJson);
        }

        public static User LoadUserGS()
        {
            // The load request is sent whether or not the client is authenticated.
            LogEventRequest request = new LogEventRequest();
            request.SetEventKey("LoadData");
            User user = null;

            request.Send((response) => {
                    if (response != null && response.ScriptData != null )
                    {
                        string json = response.ScriptData.GetString("save");
                        // An empty string or "{}" counts as no save, and the local user is left
                        // unchanged.
                        if (!string.IsNullOrEmpty(json) && json != "{}")
                        {
                            MGS.Debugging.M.Log("GS.Misc", "loading save, json:\n" + json);

                            // TypeNameHandling.None makes the deserializer ignore any $type
                            // metadata in the stored JSON.
                            user = JsonConvert.DeserializeObject<User>(json, new JsonSerializerSettings
                                    {
                                        TypeNameHandling = TypeNameHandling.None
                                    });

                            MGS.Debugging.M.Log("GS.Misc", "loading save: " + user.Print() );

                            AppController.Instance.User.UpdateUser( user );

                            user.Save();

                            Battleship.UI.MenuSystem.MenuManager.Instance.ReloadMainMenu();
                        }
                        else
                        {
                            MGS.Debugging.M.Log("GS.Misc", "no save to load.");
                        }
                    }
                });

            // The result is assigned only inside the response handler; this returns the variable's
            // value as it stands when Send returns.
            return user;
        }
    }
}
