/*
 * Runs the pre-match lobby where both commanders are chosen and both sides mark ready. Setup
 * resets the state to SelectingCommander, fills the player and opponent panels and picks default
 * commanders. For non-single-player matches it also sends the choice to the server through
 * gsChallengesHandler. An AI opponent is marked ready at once, while a fake multiplayer opponent
 * cycles through random picks on timers. _UpdateState hides every control and then shows the ones
 * for the current State, and the handlers move between SelectingCommander, Standby and Ready.
 * Readying from Standby builds the Game, stores it in the shared MenuArgs and goes to fleet
 * deployment, directly in single player or after the server callback otherwise.
 */
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameLogic.Player;
using Battleship.GameSparks;
using Battleship.View;
using MGS;
using MGS.Debugging;
using MGS.Purchasing;
using MGS.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api;
using GameSparks.Core;
using Battleship.UI.Elements;

namespace Battleship.UI.MenuSystem
{
    public class HeadToHeadMenu : Menu<HeadToHeadMenu>
    {
        /// <summary>
        /// m_PrevState records the state before each _ChangeState; both fields start at
        /// SelectingCommander.
        /// </summary>
        State m_PrevState = State.SelectingCommander;
        State m_State = State.SelectingCommander;

        [Header("HeadToHead Menu Specific")]
        #region [members]
        [SerializeField]
        PlayerPanel m_PlayerPanel;
        [SerializeField]
        CommanderDetails m_PlayerCommanderDetails;
        [SerializeField]
        PlayerPanel m_OpponentPanel;
        [SerializeField]
        CommanderDetails m_OpponentCommanderDetails;
        [SerializeField]
        CommanderScrollItem m_CommanderScrollItemPrefab;
        [SerializeField]
        CommanderScrollView m_CommanderScrollView;
        [SerializeField]
        Button m_ReadyButton;
        [SerializeField]
        Button m_BackButton;
        [SerializeField]
        Button m_LockCommanderButton;
        [SerializeField]
        Button m_CancelCommanderSelectionButton;
        [SerializeField]
        Button[] m_EditCommanderButtons;
        [SerializeField]
        Transform m_DifficultyController;
        [SerializeField]
        Transform[] m_NavigationContainers;

        [SerializeField]
        Button m_CancelReadyButton;
        [SerializeField]
        Transform m_PlayerReadyTransform;
        [SerializeField]
        Transform m_OpponentReadyTransform;
        [SerializeField]
        TextMeshProUGUI m_CountdownLabel;
        [SerializeField]
        TextMeshProUGUI m_ArenaNameLabel;
        [SerializeField]
        GridPreview m_ArenaPreview;

        /// <summary>
        /// Commander ids shown in the scroll view; filled on the first Setup and kept for later
        /// ones.
        /// </summary>
        string[] m_Commanders;
        string m_LobbyCode;
        string m_CurrentPlayerCommanderId;
        string m_CurrentOpponentCommanderId;
        Coroutine m_CountdownRoutine;

        bool m_PlayerReady = false;
        bool m_OpponentReady = false;
        /// <summary>
        /// Index into m_Commanders of the player's equipped commander; it keeps its last value (0
        /// at first) when that commander is not in the list.
        /// </summary>
        int m_DefaultIndex;

        MenuArgs m_MenuArgs;

        public enum CommanderEdit
        {
            None,
            Player,
            Opponent
        }

        /// <summary>
        /// Which commander the scroll view is editing; None means no edit is in progress, and only
        /// then are new edit requests accepted.
        /// </summary>
        CommanderEdit m_CommanderEdit;
        #endregion


        #region [public methods]

        public enum State
        {
            Standby,
            SelectingCommander,
            Ready
        }

        public static void Show(MenuArgs args = null, string friendCode = null)
        {

            HeadToHeadMenu.Open(args);
        }

        public static void Hide()
        {
            HeadToHeadMenu.Close();
        }

        #endregion

        #region [private methods]
        protected override void Setup()
        {
            // When the menu is opened without arguments, the arguments from its previous opening
            // are reused.
            m_MenuArgs = m_BaseArgs != null ? m_BaseArgs as MenuArgs : m_MenuArgs;

            m_State = State.SelectingCommander;
            m_PlayerReady = m_OpponentReady = false;

            // Every "Classic" substring is removed from the arena id before the translation
            // lookup, e.g. an id ClassicHarbor looks up General/Arena/Harbor.
            m_ArenaNameLabel.text = Utils.GetTranslation("General/Arena/" + m_MenuArgs.SelectedArenaId.Replace("Classic", string.Empty));
            m_PlayerPanel.SetPlayerInfo(Singleton<AppController>.Instance.User);
            var isFakeMatch = m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch;
            // A fake multiplayer match counts as multiplayer here even in the single player
            // variation, so the opponent panel shows the OpponentInfo name and rank.
            var isMP = m_MenuArgs.SelectedVariation != EVariation.SinglePlayer || isFakeMatch;

            if (isMP)
            {
                m_OpponentPanel.SetPlayerInfo(m_MenuArgs.OpponentInfo.DisplayName, m_MenuArgs.OpponentInfo.Rank);
            }
            else
            {
                m_OpponentPanel.SetAIInfo();
            }
            string currentPlayerCommanderId = Singleton<AppController>.Instance.User.equipedCommanderId;

            // The list is built and the click handler subscribed only on the first Setup; later
            // Setups take the else branch, so _OnCommanderClicked is never subscribed twice.
            if (m_Commanders == null)
            {
                // sp or matchmaking
                m_Commanders = DataStore.ListPossibleCommanders();
                for (int i = 0; i < m_Commanders.Length; i++)
                {
                    if (m_Commanders[i] == currentPlayerCommanderId)
                        m_DefaultIndex = i;
                }

                m_CommanderScrollView.OnItemClicked += _OnCommanderClicked;
                m_CommanderScrollView.Init(m_CommanderScrollItemPrefab, m_Commanders, m_DefaultIndex);

                // Both sides start on the player's equipped commander, e.g. if it sits at index 2,
                // both ids become m_Commanders[2].
                m_CurrentPlayerCommanderId = m_CurrentOpponentCommanderId = m_Commanders[m_DefaultIndex];
            }
            else
            {
                // a friend code was used and we know the selected player's equipped commander on server
                for (int i = 0; i < m_Commanders.Length; i++)
                {
                    if (m_Commanders[i] == currentPlayerCommanderId)
                        m_DefaultIndex = i;
                }

                m_CurrentPlayerCommanderId = m_CurrentOpponentCommanderId = m_Commanders[m_DefaultIndex];
                // Only the selection is moved here, since the scroll view already holds its items
                // from the first Setup.
                m_CommanderScrollView.SetSelectedCommander(m_CurrentPlayerCommanderId);
            }

            if (m_MenuArgs.SelectedVariation == EVariation.SinglePlayer)
            {
                int max = Utils.GetAvailableCommanders().Length;
                m_CurrentOpponentCommanderId = m_CurrentPlayerCommanderId;
                // Rerolls from the available commanders until the opponent's id differs from the
                // player's.
                while (m_CurrentOpponentCommanderId == m_CurrentPlayerCommanderId)
                {
                    int idx = UnityEngine.Random.Range(0, max);
                    m_CurrentOpponentCommanderId = Utils.GetAvailableCommanders()[idx];
                }
                if (m_MenuArgs.OpponentInfo == null || !m_MenuArgs.OpponentInfo.IsFakeMPMatch)
                {
                    // opponent doesn't need to select commander, he's AI
                    m_OpponentReady = true;
                    m_OpponentPanel.SetAIInfo();
                }
                else
                {

                    m_OpponentReady = false;
                    // Random.Range with int bounds excludes the upper one, so 0 to 3 is passed,
                    // giving one to three fake picks.
                    _FakeOppCommanderChoice(UnityEngine.Random.Range(0, 4));
                }


            }

            if (m_MenuArgs.SelectedVariation != EVariation.SinglePlayer)
            {
                string oppId = m_MenuArgs.OpponentInfo.Id;
                // Sends the scroll view's currently selected item to the server as this player's
                // commander, addressed with the opponent's id.
                GameSparksService.Instance.gsChallengesHandler.ChangeCommander(m_CommanderScrollView.CurrentScrollItem.Item, oppId);
                // check if he made his choice in the meanwhile
                if( GameSparksService.Instance.gsChallengesHandler.oppCommander != null )
                {
                    ChangeOppCommander(GameSparksService.Instance.gsChallengesHandler.oppCommander);
                }
            }

            // The arena preview, both detail panels and the visible controls are refreshed last,
            // after every id and ready flag above has been set.
            _UpdateArenaPreview();
            _UpdateCommanderDetails();
            _UpdateState();
        }


		void _FakeOppCommanderChoice(int picksLeft)
		{
			// Each pick is scheduled on a timer, so this guard ends the chain once another menu
			// sits on top.
			if( MenuManager.Instance.GetTopMenu() != this ) 
            {
				M.Log("HeadToHead", "No longer in h2h");
				// we are not in this menu anymore, return
				return;
			}
			// Picks come from the full possible list rather than the available list, so they may
			// match the player's commander.
			string[] commanders = DataStore.ListPossibleCommanders();
			int max = commanders.Length;

			int idx = UnityEngine.Random.Range (0, max);
			m_CurrentOpponentCommanderId = commanders [idx];

			// The opponent turns ready on the last pick, e.g. 1 pick left becomes 0 and ready is
			// shown one second later. A count of 0 still makes this one pick.
			picksLeft--;
			m_OpponentReady = picksLeft <= 0;

			if( m_OpponentReady )
			{
				// SetOppLobbyReady checks the top menu again, so this delayed call does nothing if
				// the lobby was left within that second.
				CoroutineExecutor.Instance.DelayedExecute(
						() => {
							SetOppLobbyReady(true);
						}, 1
				);
			}
			// update commander listing
			_UpdateArenaPreview();

			m_OpponentCommanderDetails.ShowDetails(m_CurrentOpponentCommanderId, m_MenuArgs.SelectedGameMode);
			_UpdateState();
			if( picksLeft > 0 )
			{
				// The next pick follows after a random 1 to 4 seconds, using the decremented count
				// captured by the closure.
				CoroutineExecutor.Instance.DelayedExecute(
					() => {
						// show next choice
						_FakeOppCommanderChoice(picksLeft);
					}, UnityEngine.Random.Range(1f, 4f)
				);
			}
		}

		void _ChangeState(State newState)
        {
            // A change to the current state is only logged; the change and the refresh still run.
            if( newState == m_State )
            {
                M.LogWarning("UI.HeadToHeadMenu", "Trying to change to the same state");
            }
            m_PrevState = m_State;
            m_State = newState;
            _UpdateState();
        }

        void _ResetElements()
        {
            // Null entries in the serialized arrays are skipped.
            foreach (var container in m_NavigationContainers)
            {
                if (container != null)
                    container.gameObject.SetActive(false);
            }

            foreach (var button in m_EditCommanderButtons)
            {
                if (button != null)
                    button.gameObject.SetActive(false);
            }

            m_CancelReadyButton.gameObject.SetActive(false);
            m_CancelCommanderSelectionButton.gameObject.SetActive(false);
            m_LockCommanderButton.gameObject.SetActive(false);
            m_ReadyButton.gameObject.SetActive(false);
            m_BackButton.gameObject.SetActive(true);
            m_CommanderScrollView.gameObject.SetActive(false);
            m_DifficultyController.gameObject.SetActive(false);
            m_CountdownLabel.gameObject.SetActive(false);
            m_PlayerReadyTransform.gameObject.SetActive(false);
            m_OpponentReadyTransform.gameObject.SetActive(false);
        }

        void _UpdateState()
        {
            // Every control is hidden first, so each case only enables what its state shows; the
            // back button is the one control the reset leaves on.
            _ResetElements();
            switch (m_State)
            {
                case State.Standby:
                    {
                        var isAIMatch = m_MenuArgs.OpponentInfo == null || !m_MenuArgs.OpponentInfo.IsFakeMPMatch;
                        // The difficulty picker appears only against the AI, that is, in single
                        // player without a fake multiplayer opponent.
                        if (m_MenuArgs.SelectedVariation == EVariation.SinglePlayer && isAIMatch)
                        {
                            m_DifficultyController.gameObject.SetActive(true);
                        }
                        else if( m_MenuArgs.SelectedVariation != EVariation.Matchmaking && m_MenuArgs.OpponentInfo.IsFakeMPMatch )
                        {
                            // friendly match, don't know
                        }
                        m_ReadyButton.gameObject.SetActive(true);
                        m_BackButton.gameObject.SetActive(true);

                        foreach (var container in m_NavigationContainers)
                        {
                            if (container != null)
                                container.gameObject.SetActive(true);
                        }
                    }
                    break;

                case State.SelectingCommander:
                    m_CommanderScrollView.gameObject.SetActive(true);
                    m_ReadyButton.gameObject.SetActive(true);
                    foreach (var container in m_NavigationContainers)
                    {
                        if (container != null)
                            container.gameObject.SetActive(true);
                    }
                    break;

                case State.Ready:
                    {
                        // Ready markers appear only in Matchmaking; the player's marker is always
                        // on there, and the opponent's follows m_OpponentReady.
                        if (m_MenuArgs.SelectedVariation == EVariation.Matchmaking)
                        {// MP game mode
                            m_PlayerReadyTransform.gameObject.SetActive(true);
                            m_OpponentReadyTransform.gameObject.SetActive(m_OpponentReady);
                        }
                    }
                    break;
            }



        }


        void _UpdateArenaPreview()
        {
            // The flag is set before Init, which reloads the arena description on every call.
            m_ArenaPreview.m_ButtonColours = false;
            m_ArenaPreview.Init(DataStore.LoadArenaDesc(m_MenuArgs.SelectedArenaId));
        }

        void _UpdateCommanderDetails()
        {
            m_PlayerCommanderDetails.ShowDetails(m_CurrentPlayerCommanderId, m_MenuArgs.SelectedGameMode, true);
            m_OpponentCommanderDetails.ShowDetails(m_CurrentOpponentCommanderId, m_MenuArgs.SelectedGameMode);
        }

        /// <summary>
        /// The signature matches the server callback passed to SetLobbyReady; the single player
        /// path calls it with 0 and null, and neither argument is read.
        /// </summary>
        void _GoToDeployMenu(int retCode, GSData data)
        {
            Singleton<AudioSystem>.Instance.FadeToMusicClip(EAudioFile.MusicInGame, 1, 0, 1,1);  
            // The menu switch waits one second, the length of the music fade started above. It
            // then releases the commander detail views and opens fleet deployment with the same
            // MenuArgs, which now carry the Game.
            CoroutineExecutor.Instance.DelayedExecute(() =>
            {
                _Cleanup();
                FleetDeploymentMenu.Show(m_MenuArgs);
            }, 1);
        }

        void _Cleanup()
        {
            m_OpponentCommanderDetails.Cleanup();
            m_PlayerCommanderDetails.Cleanup();
        }

        public void SetOppLobbyReady(bool oppReady)
        {
            // Calls that arrive after the lobby is no longer on top are ignored.
            if (MenuManager.Instance.GetTopMenu() == this)
            {
                // Because of the OR, a ready flag is never cleared here; only Setup resets it.
                m_OpponentReady |= oppReady;
                m_OpponentCommanderDetails.ShowDetails(m_CurrentOpponentCommanderId, m_MenuArgs.SelectedGameMode);
                m_OpponentReadyTransform.gameObject.SetActive(m_OpponentReady);
            }
        }

        public void ChangeOppCommander(string commander)
        {
            if (MenuManager.Instance.GetTopMenu() == this)
            {
                // Sets the opponent id directly, without checking it against the commander list.
                m_CurrentOpponentCommanderId = commander;
                m_OpponentCommanderDetails.ShowDetails(m_CurrentOpponentCommanderId, m_MenuArgs.SelectedGameMode);

            }
        }

        void _SaveInfo()
        {
            // Writes the chosen commander back as the user's equipped one, so the next Setup
            // starts on it.
            if( m_CurrentPlayerCommanderId != null && Singleton<AppController>.Instance != null )
                Singleton<AppController>.Instance.User.SetEquipedCommander(m_CurrentPlayerCommanderId);
        }

        void _OnCommanderClicked(CommanderScrollItem obj)
        {
            switch (m_CommanderEdit)
            {
                // Outside an edit, a locked commander disables Ready; in a player edit it disables
                // Lock instead. Both cases send the pick to the server unless the match is single
                // player.
                case CommanderEdit.None:
                    m_PlayerCommanderDetails.ShowDetails(obj.Item, m_MenuArgs.SelectedGameMode, true, obj.Locked);
                    m_ReadyButton.interactable = !obj.Locked;
                    if (m_MenuArgs.SelectedVariation != EVariation.SinglePlayer)
                    {
                        GameSparksService.Instance.gsChallengesHandler.ChangeCommander(obj.Item, m_MenuArgs.OpponentInfo.Id);
                    }
                break;
                case CommanderEdit.Player:
                    m_PlayerCommanderDetails.ShowDetails(obj.Item, m_MenuArgs.SelectedGameMode, true, obj.Locked);
                    m_LockCommanderButton.interactable = !obj.Locked;
                    if (m_MenuArgs.SelectedVariation != EVariation.SinglePlayer)
                    {
                        GameSparksService.Instance.gsChallengesHandler.ChangeCommander(obj.Item, m_MenuArgs.OpponentInfo.Id);
                    }
                break;

                // Picking for the opponent only previews the details; nothing is sent or
                // committed.
                case CommanderEdit.Opponent:
                    m_OpponentCommanderDetails.ShowDetails(obj.Item, m_MenuArgs.SelectedGameMode);
                break;
            }
        }

        public void OnCancelCommanderSelection()
        {
            // Restores the panel being edited to its committed id, which discards the previewed
            // pick.
            switch (m_CommanderEdit)
            {
                case CommanderEdit.None:
                    break;

                case CommanderEdit.Player:
                    {
                        m_PlayerCommanderDetails.ShowDetails(m_CurrentPlayerCommanderId, m_MenuArgs.SelectedGameMode, true);
                    }
                    break;

                case CommanderEdit.Opponent:
                    {
                        m_OpponentCommanderDetails.ShowDetails(m_CurrentOpponentCommanderId, m_MenuArgs.SelectedGameMode);
                    }
                    break;
            }
            // Standby is entered before the edit mode is cleared.
            _ChangeState(State.Standby);
            m_CommanderEdit = CommanderEdit.None;
           
        }

        public void OnLockCommanderClicked()
        {   // player commander
            switch (m_CommanderEdit)
            {
                // Outside an edit, as in a player edit, the scroll item becomes the player's
                // commander.
                case CommanderEdit.None:
                    m_CurrentPlayerCommanderId = m_CommanderScrollView.CurrentScrollItem.Item;
                    m_PlayerCommanderDetails.ShowDetails(m_CurrentPlayerCommanderId, m_MenuArgs.SelectedGameMode, true);
                    break;

                case CommanderEdit.Player:
                    m_CurrentPlayerCommanderId = m_CommanderScrollView.CurrentScrollItem.Item;
                    m_PlayerCommanderDetails.ShowDetails(m_CurrentPlayerCommanderId, m_MenuArgs.SelectedGameMode, true);
                    break;

                case CommanderEdit.Opponent:
                    {
                        m_CurrentOpponentCommanderId = m_CommanderScrollView.CurrentScrollItem.Item;
                        m_OpponentCommanderDetails.ShowDetails(m_CurrentOpponentCommanderId, m_MenuArgs.SelectedGameMode);
                        break;
                    }
            }

            _ChangeState(State.Standby);
            m_CommanderEdit = CommanderEdit.None;
        }

        public void OnCommanderEditClicked(string player)
        {
            // The argument must be an enum name such as Player or Opponent; Enum.Parse throws on
            // any other text.
            CommanderEdit newState = (CommanderEdit)Enum.Parse(typeof(CommanderEdit), player);
            // Requests that arrive while an edit is already in progress are ignored.
            if (m_CommanderEdit != CommanderEdit.None)
            {
                return;
            } // else updating info for one of the commanders

            m_CommanderEdit = newState;

            m_CommanderScrollView.SetSelectedCommander(m_CommanderEdit == CommanderEdit.Player ? m_CurrentPlayerCommanderId : m_CurrentOpponentCommanderId);
            _ChangeState(State.SelectingCommander);
            // Simulating a click on the newly selected item refreshes the edited panel and the
            // button state for it.
            _OnCommanderClicked(m_CommanderScrollView.CurrentScrollItem);
        }

        public void OnCancelReady()
        {
            if (m_MenuArgs.SelectedVariation != EVariation.SinglePlayer)
            {// prune the lobby
                // The server is told first and the local reset runs in _OnCancelCallback; single
                // player runs the reset at once with dummy arguments.
                GameSparksService.Instance.gsChallengesHandler.CancelLobbyReady(_OnCancelCallback);
            }
            else
            {
                _OnCancelCallback(0, null);
            }
        }

        void _OnCancelCallback(int r, GSData d)
        {
            M.Log("HeadToHead", "_OnCancelCallback");
            // Any running countdown is stopped and forgotten, so a later ready starts clean.
            if (m_CountdownRoutine != null) StopCoroutine(m_CountdownRoutine);
            m_CountdownRoutine = null;
            m_CountdownLabel.gameObject.SetActive(false);
            m_PlayerReady = false;
            _ChangeState(State.Standby);
        }

        public void OnReadyClicked()
        {
            // Ready works in two steps: from SelectingCommander it commits the scroll item, and
            // from Standby it builds the game.
            if (m_State == State.SelectingCommander)
            {
                // select this commander
                m_CurrentPlayerCommanderId = m_CommanderScrollView.CurrentScrollItem.Item;

                if (m_MenuArgs.SelectedVariation != EVariation.SinglePlayer || (m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch) )
                {
                    // Against a real or fake multiplayer opponent, m_State is set without
                    // _ChangeState and the method re-enters in the Standby branch. One click
                    // therefore both commits the commander and readies, with no refresh drawn in
                    // between.
                    m_State = State.Standby; // need to go and wait for the Ready below
                    OnReadyClicked();
                }
                else
                {
                    _ChangeState(State.Standby); // go back to menu selection for commander, with the new picked one
                }
            }
            else if (m_State == State.Standby)
            {
                // state has changed to Ready
                _ChangeState(State.Ready);
                m_PlayerReady = true;

                m_MenuArgs.SelectedCommanderId = m_CurrentPlayerCommanderId;
                m_MenuArgs.SelectedOpponentCommanderId = m_CurrentOpponentCommanderId;

                int aiDiff = -1;
                // Inactive toggles are included, so the index is found even while the picker is
                // hidden. The first toggle that is on gives the difficulty, and -1 means none is
                // on.
                var difficulties = m_DifficultyController.GetComponentsInChildren<Toggle>(true);
                for( int i = 0; i < difficulties.Length; i++)
                {
                    if( difficulties[i].IsOn )
                    {
                        aiDiff = i;
                        break;
                    }
                }
                // start game, fleet deployment or go to question popup if multiplayer

                string keyForCommander = m_MenuArgs.SelectedCommanderId;
                // Classic mode sends the commander key with _CLA appended, e.g. an id X becomes
                // X_CLA; other modes send the plain id.
                if( m_MenuArgs.SelectedGameMode == EGameMode.Classic )
                {
                    keyForCommander += "_CLA";
                }


                var mods = new GameModifiers();
                mods.ChainedShotsEnabled = true;
                mods.ShowNearMisses = false;
                mods.GridSize = 10;
                mods.DynamicAbilityCosts = false;
                mods.GameMode = m_MenuArgs.SelectedGameMode;
                mods.Variation = m_MenuArgs.SelectedVariation;
                // Int Random.Range excludes the upper bound, so the first player index is 0 or 1.
                mods.firstPlayerIdx = UnityEngine.Random.Range(0, 2);

                mods.AIDiff = aiDiff;

                EPlayerType localPlayerType;
                // Single player sets the AI player type, and every other variation sets Remote.
                if (mods.Variation == EVariation.SinglePlayer)
                {
                    localPlayerType = EPlayerType.AI;

                }
                else
                {
                    localPlayerType = EPlayerType.Remote;
                }

                string arenaId = m_MenuArgs.SelectedArenaId;

                Game g = new Game(localPlayerType, mods, arenaId, m_MenuArgs.SelectedCommanderId, m_MenuArgs.SelectedOpponentCommanderId, m_MenuArgs.OpponentInfo);
                g.UIGameView = new UIGameView(g);

                Singleton<DebugSystem>.Instance.Tracking.LogEvent("Starting " + m_MenuArgs.SelectedVariation  + "  game with arena " + arenaId + ", commander " + m_MenuArgs.SelectedCommanderId + ", opp commander " + m_MenuArgs.SelectedOpponentCommanderId);
                // Player 0 gets the GameSparks display name.
                g.players[0].playerdisplayName = GameSparksService.Instance.playerDisplayName;
                m_MenuArgs.Game = g; // set game object to args for passing over to fleet deployment and playing menus

				// set timer only once game is constructed
				if( m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch )
				{
					// The fake opponent's turn time from the arguments is applied to the match
					// timer.
					g.matchTimer.SetTimerValue(m_MenuArgs.TurnTime);
				}

                // Single player skips the server and goes straight to deployment; otherwise
                // deployment waits for SetLobbyReady's callback.
                if (m_MenuArgs.SelectedVariation == EVariation.SinglePlayer)
                {
                    _GoToDeployMenu(0, null);
                }
                else
                {
                    GameSparksService.Instance.gsChallengesHandler.SetLobbyReady(m_MenuArgs.SelectedArenaId,
                                                                                 m_MenuArgs.SelectedCommanderId,
                                                                                 keyForCommander,
                                                                                 _GoToDeployMenu);

                }
                // Runs right after the request, before the delayed menu switch.
                _SaveInfo();
            }
        }

        #endregion
        public override void OnBackPressed()
        {
            // ask if sure to quit
            if (m_State == State.SelectingCommander)
            {
                // Leaving during commander selection needs confirmation; the prompt's yes callback
                // performs the exit.
                var p = Popup<Prompt>.Show(new PopupArgs(string.Empty, Utils.GetTranslation("PopUp/Text/Leave"))) as Prompt;
                p.onYesCallback = () =>
                {
                    _OnBackConfirmed();
                };
            }
            else if (m_State == State.Standby)
            {
                // From Standby, Back returns to commander selection without a prompt.
                _ChangeState(State.SelectingCommander);
            }
            else if (m_State == State.Ready)
            {
                // Cancelled as the cancel button does, so the server hears of it too.
                OnCancelReady();
            }
        }

        void _OnBackConfirmed()
        {
            // A fake multiplayer match has its variation set back to Matchmaking before leaving.
            if (m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch)
            {
                m_MenuArgs.SelectedVariation = EVariation.Matchmaking;
            }
            // The lobby exit is sent for every variation. The opponent info is then cleared so the
            // shared MenuArgs carry no opponent into the next menu.
            GameSparksService.Instance.gsChallengesHandler.ExitLobby(null);
            m_MenuArgs.OpponentInfo = null;
            // A rematch resets to the main menu instead of closing this menu onto whatever lies
            // beneath it.
            if (m_MenuArgs.IsRematch)
                MenuManager.Instance.ResetToMainMenu();
            else
                Close();
        }

        public void ForceExitOfH2H()
        {
            // Skips the confirmation prompt and exits as if it had been accepted.
            _OnBackConfirmed();
        }

        public void OnShareButtonClicked()
        {
            NativeShare.Share("Join me in my Battleship lobby with the code: 1234", null, null, string.Empty, "text/plain", true, "Select sharing app");
        }

        public void OnFacebookInviteClicked()
        {
        }

        public void OnPurchaseButtonClicked()
        {
            M.LogWarningF("UI.HeadToHeadMenu", "Fake purchase for {0} fleet.", m_CommanderScrollView.CurrentScrollItem.Item);
            // The product id is commander_ plus the lowercased selected id, e.g. an item Alpha
            // purchases commander_alpha.
            Singleton<IAPController>.Instance.Purchase("commander_" + m_CommanderScrollView.CurrentScrollItem.Item.ToLower());
        }
    }
}
