using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.Data.Descriptor;

namespace Battleship.UI.Elements
{
	/// <summary>
	/// Small picture of an arena's grid: one cell image per square, row 0 on top, blocked squares
	/// in their own colour.
	/// </summary>
	public class GridPreview : MonoBehaviour
	{
		/// <summary>
		/// On, open cells take the selection button's colour; off for a plain preview.
		/// </summary>
		public bool m_ButtonColours = true;

		[SerializeField] private Color m_CellColour = Color.white;
		[SerializeField] private Color m_ButtonCellColour = Color.gray;
		[SerializeField] private Color m_BlockedColour = Color.black;

		private List<Image> m_Cells = new List<Image>();

		public void Init(ArenaDesc arena)
		{
			foreach (Image old in m_Cells) {
				Destroy(old.gameObject);
			}
			m_Cells.Clear();

			int w = arena.width;
			int h = arena.height;
			bool[,] blocked = new bool[w, h];
			foreach (Coord c in arena.blocked) {
				blocked[c.x, c.y] = true;
			}

			Color open = m_ButtonColours ? m_ButtonCellColour : m_CellColour;
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					GameObject go = new GameObject(string.Format("Cell {0},{1}", x, y));
					go.AddComponent<RectTransform>();
					Image cell = go.AddComponent<Image>();
					cell.rectTransform.SetParent(transform, false);
					cell.rectTransform.anchorMin = new Vector2((float)x / w, 1f - (float)(y + 1) / h);
					cell.rectTransform.anchorMax = new Vector2((float)(x + 1) / w, 1f - (float)y / h);
					cell.rectTransform.sizeDelta = Vector2.zero;
					cell.color = blocked[x, y] ? m_BlockedColour : open;
					m_Cells.Add(cell);
				}
			}
		}
	}
}
