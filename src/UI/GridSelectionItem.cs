using System;
using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.UI.Elements;

namespace Battleship.UI
{
	/// <summary>
	/// A grid style choice ("classic" or "enhanced") of the arena selection, with a preview of
	/// the arena's grid in that style.
	/// </summary>
	public class GridSelectionItem : MonoBehaviour
	{
		[SerializeField] private Button m_Button;
		[SerializeField] private GameObject m_SelectedMark;
		[SerializeField] private GameObject m_DisabledOverlay;
		[SerializeField] private GridPreview m_GridPreview;

		private string m_Type;

		public void Init(string type, Action<string> onSelected)
		{
			m_Type = type;
			m_Button.onClick.AddListener(() => { onSelected(m_Type); });
		}

		public void SetSelected(bool state)
		{
			m_SelectedMark.SetActive(state);
		}

		public void SetDisabled(bool state)
		{
			m_DisabledOverlay.SetActive(state);
			m_Button.interactable = !state;
		}

		/// <summary>
		/// The classic grid of an arena is "<id>Classic"; the menu passes the bare id in Classic
		/// mode, so the classic item adds it.
		/// </summary>
		public void UpdateArenaDetails(string arenaId)
		{
			if (m_Type == "classic" && !arenaId.EndsWith("Classic")) {
				arenaId += "Classic";
			}
			m_GridPreview.Init(DataStore.LoadArenaDesc(arenaId));
		}
	}
}
