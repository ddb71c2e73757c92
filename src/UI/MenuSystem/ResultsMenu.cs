/*
 * Builds the end-of-game results screen from the Game in ResultsArgs. Setup fills the player and
 * opponent panels (an AI panel when there is no opponent info), the turn count, a table of stat
 * rows and both results columns, then makes every collected label fully transparent. FadeLabels,
 * CheckWinner and PlaySoundEffect are public steps called afterwards, and FadeLabels relies on the
 * label list that Setup built. Continue lowers the music, clears the table and results, and passes
 * the same args to RewardsMenu.
 */
using Battleship.Audio;
using Battleship.Data;
using Battleship.GameSparks;
using Battleship.Rate;
using Battleship.UI.MenuSystem;
using MGS;
using MGS.Debugging;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    public class ResultsMenu : Menu<ResultsMenu>
    {
        [Header("ResultsMenu specific")]
        [SerializeField]
        private TextMeshProUGUI m_TurnsLabel;

        [SerializeField]
        private PlayerPanel m_PlayerPanel;

        [SerializeField]
        private PlayerPanel m_OpponentPanel;

        [SerializeField]
        private PlayerResults m_PlayerResults;

        [SerializeField]
        private PlayerResults m_OpponentResults;

        [SerializeField]
        private Transform m_ResultsLabelContainer;
        
        [SerializeField]
        private Transform m_TableEntryPrefab;

        private ResultsArgs m_ResultsArgs;

        private Game m_Game;
        private GamePlayer m_Player;
        private GamePlayer m_Opponent;

        /// <summary>
        /// Every label that starts hidden and is revealed together by FadeLabels; filled in Setup.
        /// </summary>
        private List<TextMeshProUGUI> m_AllLabels;

        public static void Show(ResultsArgs args)
        {
            Open(args);
        }

        public void PlaySoundEffect()
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCommandersBannerSlidingDown);
        }

        protected override void Setup()
        {
            m_ResultsArgs = m_BaseArgs as ResultsArgs;

            m_Game = m_ResultsArgs.game;

            m_Player = m_Game.GetLocalPlayer();
            m_Opponent = m_Game.GetOpponentForPlayer(m_Player.playerId);

            m_PlayerPanel.SetPlayerInfo(m_Player.User);

            if (m_Game.OpponentInfo != null)
            {
                OpponentInfo op = m_Game.OpponentInfo;
                m_OpponentPanel.SetPlayerInfo(op.DisplayName, op.Rank);
            }
            else
            {
                m_OpponentPanel.SetAIInfo();
            }

            // The count goes on a new line at 1.5 times the label's font size, for example a 40 pt
            // label gives size=60.
            m_TurnsLabel.text = string.Format(Utils.GetTranslation("Results/Text/Turns") + "\n<size={0}>{1}</size>", m_TurnsLabel.fontSize * 1.5f, m_ResultsArgs.game.currentTurn);

            // Values 0 to 6 of EResultStats become rows keyed by enum name, for example
            // "Results/Text/Score". A None value gets no row, and Score is preceded by an empty
            // half-height spacer and drawn larger at 1.5x height.
            for (int i = 0; i < 7; ++i)
            {
                EResultStats entryType = (EResultStats)i;

                if (entryType == EResultStats.Score)
                {
                    _InsertEntry(string.Empty, 42, 0.5f);
                    _InsertEntry(Utils.GetTranslation("Results/Text/" + entryType), 60, 1.5f);
                }
                else if (entryType != EResultStats.None)
                {
                    _InsertEntry(Utils.GetTranslation("Results/Text/" + entryType), fontMaxSize: 42f);
                }
            }

            m_PlayerResults.Init(m_Game, m_Player);
            m_OpponentResults.Init(m_Game, m_Opponent);

            m_AllLabels = new List<TextMeshProUGUI>();

            m_AllLabels.Add(m_TurnsLabel);
            m_AllLabels.AddRange(m_ResultsLabelContainer.GetComponentsInChildren<TextMeshProUGUI>());
            m_AllLabels.AddRange(m_PlayerResults.GetComponentsInChildren<TextMeshProUGUI>());
            m_AllLabels.AddRange(m_OpponentResults.GetComponentsInChildren<TextMeshProUGUI>());

            foreach (TextMeshProUGUI label in m_AllLabels)
            {
                label.color = new Color(1, 1, 1, 0);
            }
        }

        public void CheckWinner()
        {
            // Victory/Defeat
            m_PlayerResults.FlagWinner();
            m_OpponentResults.FlagWinner();
        }

        public void FadeLabels()
        {
            TextMeshProUGUI[] labelArray = m_AllLabels.ToArray();
            int numLabels = labelArray.Length;

            // Tweens alpha from 0 to 1 over one second on a snapshot array, so labels added after
            // this call are not faded.
            LeanTween.value(gameObject, 0f, 1f, 1f).setOnUpdate(
                (float val) =>
                {
                    for (int i = 0; i < numLabels; i++)
                    {
                        labelArray[i].color = new Color(1, 1, 1, val);
                    }
                });
        }


        /// <summary>
        /// Creates one table row under the container; entryScaleWeight scales the prefab's
        /// preferred height, for example 50 with weight 0.5 gives 25.
        /// </summary>
        private Transform _InsertEntry(string entryText = "", float fontMaxSize = 42f, float entryScaleWeight = 1f)
        {
            Transform entryHolder = Instantiate(m_TableEntryPrefab, m_ResultsLabelContainer);

            TextMeshProUGUI textLabel = entryHolder.GetComponentInChildren<TextMeshProUGUI>();
            textLabel.text = entryText;
            textLabel.fontSizeMax = fontMaxSize;

            // Rows start transparent like the other labels until FadeLabels reveals them.
            textLabel.color = new Color(1, 1, 1, 0);

            LayoutElement le = entryHolder.GetComponent<LayoutElement>();
            le.preferredHeight *= entryScaleWeight;

            return entryHolder;
        }

        public static void Hide()
        {
            Close();
        }

        public override void OnBackPressed()
        {
        }

        private void _Cleanup()
        {
            m_PlayerResults.Cleanup();
            m_OpponentResults.Cleanup();

            // Removes every table row so the next Setup builds the table from an empty container.
            foreach (Transform t in m_ResultsLabelContainer)
            {
                Destroy(t.gameObject);
            }
        }

        void Update()
        {

        }

        public void OnContinueClicked()
        {
            AudioSystem.Instance.FadeMusicToValue(0.25f, 0.5f);
            _Cleanup();
            // The same ResultsArgs reach RewardsMenu, so it sees the same Game.
            RewardsMenu.Show(m_ResultsArgs);
        }
    }
}
