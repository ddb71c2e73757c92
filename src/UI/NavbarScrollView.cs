/*
 * Provides the shared base for horizontal item strips built on Unity's ScrollRect. It holds the
 * item array and the current and previous selection, and raises OnItemClicked when a subclass
 * passes a click to the base. SetSelectedIndex clears any highlight, scrolls to the index and
 * routes the item through the subclass's click handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public abstract class NavbarScrollView<T> : UnityEngine.UI.ScrollRect where T : IScrollItem
	{
		public event Action<T> OnItemClicked;

		protected T[] m_ScrollItems;
		protected T m_PrevItem = default(T);
		protected T m_CurrentItem = default(T);

		public T CurrentScrollItem { get { return m_CurrentItem; } }

		public abstract void Init(object prefab, System.Collections.IEnumerable collection, int start);

		public void SetSelectedIndex(int index)
		{
			if (m_PrevItem != null) {
				m_PrevItem.SetSelected(false);
			}

			if (m_CurrentItem != null) {
				m_CurrentItem.SetSelected(false);
			}

			// With both cleared, the click below cannot hit the "already current" early return,
			// and no sound plays because there is no previous item.
			m_PrevItem = m_CurrentItem = default(T);

			ScrollToItemIndex(index);
			_OnItemClicked(m_ScrollItems[index]);
		}

		public abstract void SetSelectedItem(T item);
		protected virtual void _OnItemClicked(T item, bool forceUpdate = false)
		{
			if (OnItemClicked != null) {
				OnItemClicked(item);
			}
		}

		public virtual void ScrollToItemIndex(int index)
		{
			// Example: index 2 of 5 items gives 0.5, the last item 1; the spacers are not counted.
			horizontalNormalizedPosition = (float)index / Mathf.Max(1, m_ScrollItems.Length - 1);
		}

		public abstract void Sort();

		protected GameObject CreateSpacer(Vector2 size, Transform parent = null)
		{
			// The spacer is an empty element the size of one item. A null parent leaves it at the
			// scene root.
			GameObject spacer = new GameObject("Spacer");
			spacer.AddComponent<RectTransform>();
			LayoutElement layout = spacer.AddComponent<LayoutElement>();
			layout.preferredHeight = size.y;
			layout.preferredWidth = size.x;
			spacer.transform.SetParent(parent);

			return spacer;
		}
	}
}
