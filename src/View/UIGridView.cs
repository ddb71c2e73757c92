using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.Data.Descriptor;

namespace Battleship.View
{
    /// <summary>
    /// One player's grid on the match screen: a cell "Cell x,y" per square of the player's arena
    /// under the placeholder, and a "Compartment" image in the cell of each ship compartment.
    /// </summary>
    public class UIGridView : MonoBehaviour
    {
        private Transform m_Placeholder;
        private int m_GridId;
        private bool m_IsOwnGrid;
        private GamePlayer m_Player;
        private Image[,] m_Cells;

        public void SetGridPlaceholder(Transform placeholder)
        {
            m_Placeholder = placeholder;
        }

        /// <summary>
        /// Cells are anchored in columns and rows over the placeholder, row 0 on top. The cells of
        /// an earlier build are destroyed.
        /// </summary>
        public void Construct(int gridId, bool isOwnGrid, GamePlayer player)
        {
            m_GridId = gridId;
            m_IsOwnGrid = isOwnGrid;
            m_Player = player;

            if (m_Cells != null)
            {
                foreach (Image cell in m_Cells)
                    Destroy(cell.gameObject);
            }

            ArenaDesc arena = DataStore.LoadArenaDesc(player.ArenaDescId);
            int w = arena.width;
            int h = arena.height;
            m_Cells = new Image[w, h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Image cell = _CreateImage(string.Format("Cell {0},{1}", x, y), m_Placeholder);
                    cell.rectTransform.anchorMin = new Vector2((float)x / w, 1f - (float)(y + 1) / h);
                    cell.rectTransform.anchorMax = new Vector2((float)(x + 1) / w, 1f - (float)y / h);
                    m_Cells[x, y] = cell;
                }
            }
        }

        /// <summary>
        /// A hidden fleet still gets its compartments, inactive, so the grid knows where they are.
        /// </summary>
        public void CreatePlayerFleet(bool visible)
        {
            foreach (Ship ship in m_Player.Fleet)
            {
                foreach (ShipCompartment compartment in ship.Compartments)
                {
                    Coord c = compartment.GetGridCoord();
                    Image image = _CreateImage("Compartment", m_Cells[c.x, c.y].transform);
                    image.color = Color.grey;
                    image.rectTransform.anchorMin = Vector2.zero;
                    image.rectTransform.anchorMax = Vector2.one;
                    image.gameObject.SetActive(visible);
                }
            }
        }

        private Image _CreateImage(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            Image image = go.AddComponent<Image>();
            image.rectTransform.SetParent(parent, false);
            image.rectTransform.sizeDelta = Vector2.zero;
            return image;
        }
    }
}
