/*
 * Shows the player's name, rank, badge, equipped commander and current missions, and routes the
 * buttons to other menus. Setup prepares the shared MenuArgs and may start a tutorial lesson or
 * the rating popup, while OnEnable and Reload rebuild the player data. Update keeps a loading icon
 * in place of the display name until a non-empty name can be read. Each mode button writes its
 * variation into the same MenuArgs before passing it to GameModesMenu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MGS;
using MGS.Analytics;
using Battleship.UI.MenuSystem;
using Battleship.Data;
using TMPro;
using GameSparks.Api;
using Battleship.GameSparks;
using Battleship.Missions;
using Battleship.Audio;
using Battleship.FTUE;
using Battleship.Rate;
namespace Battleship.UI.MenuSystem
{
    public class MainMenu : Menu<MainMenu>
    {
        /// <summary>
        /// Shared args object passed to every submenu opened from here; the mode buttons set
        /// SelectedVariation on it before passing it on.
        /// </summary>
        private MenuArgs m_MenuArgs;

        /// <summary>
        /// Id of the commander whose texture is on screen, used to skip reloading the same texture;
        /// it starts empty, so the first update always loads one.
        /// </summary>
        private string m_DisplayedCommander = string.Empty;

        [Header("MainMenu specific")]
        [SerializeField]
        private Image m_Commander;

        [SerializeField]
        private Image m_CommanderBackground;

        [SerializeField]
        private TextMeshProUGUI m_PlayerNameLabel;

        [SerializeField]
        private RankProgressBar m_PlayerRankProgress;

        [SerializeField]
        private PlayerBadge m_PlayerBadge;

        [SerializeField]
        private MissionProgressBar m_MissionProgressBarPrefab;

        [SerializeField]
        private Transform m_MissionsContainer;

        private List<MissionProgressBar> m_MissionProgressList;

        [SerializeField]
        private LoadingIcon m_LoadingIconPrefab;
		private LoadingIcon m_LoadingIcon;

		/// <summary>
		/// Seconds left before the next display-name read in Update; set back to 3 when the service
		/// instance is missing.
		/// </summary>
		float count = 3f;
		/// <summary>
		/// True while the display name is still awaited; once false, Update does nothing.
		/// </summary>
		bool checkName = true;

        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        public static void Hide()
        {
            Close();
        }

        protected override void Setup()
        {
            // Without args a fresh MenuArgs is created, so the button handlers have an object to
            // write SelectedVariation to.
            if (m_BaseArgs == null)
            {
                m_MenuArgs = new MenuArgs();
            }
            else
            {
                m_MenuArgs = m_BaseArgs as MenuArgs;
            }

            m_PlayerNameLabel.text = GameSparksService.Instance.playerDisplayName;


            // Trigger FTUE
            FTUEController.Instance.TriggerLesson(EFTUEIds.CommandersMode);

            if(RateController.Instance.ShouldTriggerPopup())
            {
                RateController.Instance.ShowEnjoyingAppPopup();
            }

        }

        private void _UpdatePlayerInfo()
        {
            m_PlayerBadge.Init(AppController.Instance.User);
            m_PlayerRankProgress.Init(AppController.Instance.User);
            m_PlayerNameLabel.text = GameSparksService.Instance.playerDisplayName;
        }

        private void _UpdateMissionList()
        {
            List<Mission> missions = MissionSystem.Instance.GetMissions();

            // Bars from an earlier call are destroyed and forgotten so missions are not listed
            // twice; the list itself is created on the first call.
            if (m_MissionProgressList != null)
            {
                foreach (MissionProgressBar missionBar in m_MissionProgressList)
                {
                    Destroy(missionBar.gameObject);
                }

                m_MissionProgressList.Clear();
            }
            else
            {
                m_MissionProgressList = new List<MissionProgressBar>();
            }

            foreach (Mission mission in missions)
            {
                MissionProgressBar bar = Instantiate(m_MissionProgressBarPrefab, m_MissionsContainer);
                bar.Init(mission, false, true);
                m_MissionProgressList.Add(bar);
            }
        }

        private void _UpdateEquipedCommander()
        {
            string commanderId = AppController.Instance.User.equipedCommanderId;

            // Skip the reload only when a real commander is already shown; an empty id always
            // falls through and loads the default.
            if (!string.IsNullOrEmpty(commanderId) && commanderId == m_DisplayedCommander)
            {
                return;
            }

            if (string.IsNullOrEmpty(commanderId))
            {
                // An empty id falls back to the default, so the texture key becomes "ENG_BASE".
                commanderId = "ENG";
            }

            var texture = ResourceManager.LoadCommanderTexture(string.Format("{0}_BASE", commanderId));

            if (texture != null)
            {
                // A missing texture leaves the previous sprite in place, yet the id below is still
                // recorded as displayed.
                m_Commander.sprite = texture;
            }

            m_DisplayedCommander = commanderId;
        }

        void OnEnable()
        {
            _UpdatePlayerInfo();
            _UpdateEquipedCommander();
            _UpdateMissionList();
			GameController.Instance.SetMainMenuBackground();
        }

        /// <summary>
        /// Empty override, so the back action does nothing on the main menu.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        private void Update() {
			// On the first frame the label is hidden behind a half-scale loading icon; after about
			// 3 seconds the name is read, and while it stays empty the countdown remains at or
			// below zero, so it is read again every frame.
			if (checkName) {
				if (m_LoadingIcon == null) {
                    m_LoadingIcon = Instantiate(m_LoadingIconPrefab, m_PlayerNameLabel.transform);
                    m_PlayerNameLabel.enabled = false;
					m_LoadingIcon.transform.localScale *= 0.5f;
				}

				if (count <= 0) {
					if (GameSparksService.Instance != null) {
						string name = GameSparksService.Instance.playerDisplayName;

						checkName = string.IsNullOrEmpty(name);

						if (!checkName) {
							m_PlayerNameLabel.text = name;
							if (m_LoadingIcon != null) {
								Destroy (m_LoadingIcon.gameObject);
							}
							m_PlayerNameLabel.enabled = true;
						}
					} else {
						// No service yet: wait another 3 seconds before trying again.
						count = 3;
					}
				} else {
					count -= Time.deltaTime;
				}
			}
		}


        public void OnCommanderSelectionClicked()
        {
            CommanderSelectionMenu.Show(m_MenuArgs);
        }

        public void OnProfileClicked()
        {
            ProfileMenu.Show();
        }

        public void Reload()
        {
            _UpdatePlayerInfo();
            _UpdateEquipedCommander();
            _UpdateMissionList();
        }

        public void OnShopClicked()
        {
            ShopMenu.Show(null);
        }

        public void OnSettingsClicked()
        {
            SettingsMenu.Show();
        }

        public void OnSoloPlayClicked()
        {
            m_MenuArgs.SelectedVariation = EVariation.SinglePlayer;
            GameModesMenu.Show(m_MenuArgs);
        }

        public void OnInviteFriendClicked()
        {
            // Online modes need a connection; without one the lost-connection popup is shown and
            // no menu opens.
            if (_HasConnection())
            {
                m_MenuArgs.SelectedVariation = EVariation.InviteFriend;
                GameModesMenu.Show(m_MenuArgs);
            }
            else
            {
                ConnectionManager.Instance.LostConnectionPopup();
            }
        }

        public void OnMatchmakingClicked()
        {
            if (_HasConnection())
            {
                m_MenuArgs.SelectedVariation = EVariation.Matchmaking;
                GameModesMenu.Show(m_MenuArgs);
            } else
            {
                ConnectionManager.Instance.LostConnectionPopup();
            }
        }

        bool _HasConnection()
        {
            return ConnectionManager.Instance.connected;
        }
    }
}
