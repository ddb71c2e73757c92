/*
 * Carries the player's choices from one menu to the next: game mode, variation, arena, both
 * commander ids, opponent, game and rematch flag. The constructor defaults to Commanders mode in
 * single player with nothing else chosen. TurnTime stays 0 because the constructor does not set
 * it. Menus such as TitleMenu fill in fields and pass the same instance on.
 */
using UnityEngine;
using Facebook.Unity;
using Battleship.Data;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MGS.Analytics;
using MGS.Debugging;
using MGS;

namespace Battleship.UI.MenuSystem
{
    public class MenuArgs : Args
    {
        public EGameMode SelectedGameMode;
        public EVariation SelectedVariation;
        public string SelectedArenaId;
        public string SelectedCommanderId;
        public string SelectedOpponentCommanderId;
        public OpponentInfo OpponentInfo;
        public Data.Game Game;
        public float TurnTime;
        public bool IsRematch;

        public MenuArgs()
        {
            SelectedGameMode = EGameMode.Commanders;
            SelectedVariation = EVariation.SinglePlayer;
            SelectedArenaId = null;
            SelectedCommanderId = null;
            OpponentInfo = null;
            Game = null;
            IsRematch = false;
            SelectedOpponentCommanderId = null;
        }
    }
}
