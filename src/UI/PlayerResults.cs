/*
 * Fills one player's results column. Init sets the name and adds one entry for each EResultStats
 * value other than None, with a blank spacer entry just before Score. FlagWinner then shows
 * Victory or Defeat by comparing the game's winner with the player stored by Init, so it must be
 * called after Init. Cleanup destroys the entries and blanks both labels so the column can be
 * filled again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;

namespace Battleship.UI
{
	/// <summary>
	/// One player's column of the results table: name, a figure per EResultStats row (laid out as
	/// ResultsMenu lays out the row labels) and Victory or Defeat.
	/// </summary>
	public class PlayerResults : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI m_NameLabel;
		[SerializeField] private TextMeshProUGUI m_ResultLabel;
		[SerializeField] private Transform m_EntriesContainer;
		[SerializeField] private Transform m_EntryPrefab;

		private Game m_Game;
		private GamePlayer m_Player;
		/// <summary>
		/// Every entry made by _InsertEntry, kept so that Cleanup can destroy them.
		/// </summary>
		private List<Transform> m_Entries = new List<Transform>();

		public void Init(Game game, GamePlayer player)
		{
			m_Game = game;
			m_Player = player;
			m_NameLabel.text = player.playerdisplayName;
			m_ResultLabel.text = string.Empty;

			foreach (EResultStats stat in Enum.GetValues(typeof(EResultStats))) {
				if (stat == EResultStats.None) {
					continue;
				}
				if (stat == EResultStats.Score) {
					_InsertEntry(string.Empty, 0.5f);
				}
				int value = player.GetResultStat(stat);
				_InsertEntry(stat == EResultStats.Accuracy ? value + "%" : value.ToString(), stat == EResultStats.Score ? 1.5f : 1f);
			}
		}

		public void FlagWinner()
		{
			m_ResultLabel.text = Utils.GetTranslation(m_Game.winner == m_Player ? "Results/Text/Victory" : "Results/Text/Defeat");
		}

		public void Cleanup()
		{
			foreach (Transform entry in m_Entries) {
				Destroy(entry.gameObject);
			}
			m_Entries.Clear();
			m_NameLabel.text = m_ResultLabel.text = string.Empty;
		}

		private void _InsertEntry(string text, float heightWeight)
		{
			Transform entry = Instantiate(m_EntryPrefab, m_EntriesContainer);
			entry.GetComponentInChildren<TextMeshProUGUI>().text = text;
			// Multiplies the prefab's own preferred height, so an entry 40 high becomes 20 as the
			// spacer and 60 for Score.
			entry.GetComponent<LayoutElement>().preferredHeight *= heightWeight;
			m_Entries.Add(entry);
		}
	}
}
