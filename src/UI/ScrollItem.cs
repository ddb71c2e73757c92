/*
 * Defines the base for one entry in a scroll strip. It stores the item's data and index and finds
 * its child thumbnail, button and lock icon. It passes the scroll viewport to every soft mask
 * under it. Selection and lock state live in a bit-flag field; every SetFlag or UnsetFlag call
 * makes the subclass redraw through UpdateState. Init must run before Size is set, because the
 * layout element is fetched there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Battleship.UI
{
	public abstract class ScrollItem<T> : MonoBehaviour, IScrollItem, IControlState
	{
		[Flags]
		public enum StateFlags
		{
			/// <summary>
			/// SelectedAndLocked is its own bit; setting Selected and Locked together yields 3, not
			/// this value.
			/// </summary>
			Default = 0, Selected = 1, Locked = 2, SelectedAndLocked = 4
		}

		[SerializeField] protected Sprite m_ActiveSprite;
		[SerializeField] protected Sprite m_DefaultSprite;
		[SerializeField] protected Sprite m_LockedSprite;

		protected StateFlags m_State;
		protected SoftMaskScript[] m_SoftMasks;

		protected T m_Item;
		protected Button m_Button;
		protected Image m_ItemTex;
		protected Image m_LockIcon;

		private LayoutElement m_LayoutElement;
		private RectTransform m_MaskArea;
		private Vector2 m_Size;
		private int m_Index;

		public T Item
		{
			get { return m_Item; }
			set { m_Item = value; }
		}

		public Vector2 Size
		{
			get { return m_Size; }
			set {
				m_Size = value;
				_UpdateSize();
			}
		}

		public RectTransform MaskArea
		{
			get { return m_MaskArea; }
			set {
				m_MaskArea = value;
				_UpdateElementsMask();
			}
		}

		public Button Button
		{
			get { return m_Button; }
		}

		public bool Selected
		{
			get { return (m_State & StateFlags.Selected) != 0; }
		}

		public bool Locked
		{
			get { return (m_State & StateFlags.Locked) != 0; }
		}
		
		public int Index
		{
			get { return m_Index; }
		}


		public virtual void Init(int index, T item, RectTransform mask)
		{
			m_Index = index;
			m_Item = item;
			m_MaskArea = mask;

			m_LayoutElement = GetComponent<LayoutElement>();

			m_ItemTex = transform.Find("Thumb").GetComponent<Image>();
			m_Button = transform.Find("Button").GetComponent<Button>();
			m_LockIcon = transform.Find("Lock").GetComponent<Image>();
			// Passing true includes inactive children, so masks on hidden elements also get the
			// mask area.
			m_SoftMasks = GetComponentsInChildren<SoftMaskScript>(true);

			_UpdateElementsMask();
		}

		public void SetSelected(bool state)
		{
			if (state) SetFlag((int)StateFlags.Selected);
			else UnsetFlag((int)StateFlags.Selected);
		}

		public void SetLocked(bool state)
		{
			if (state) SetFlag((int)StateFlags.Locked);
			else UnsetFlag((int)StateFlags.Locked);
		}

		#region IScrollItem
		public abstract string GetItemId();
		#endregion

		#region WidgetStateSystem

		private void _UpdateSize()
		{
			m_LayoutElement.preferredWidth = m_Size.x;
			m_LayoutElement.preferredHeight = m_Size.y;
		}

		private void _UpdateElementsMask()
		{
			if (m_SoftMasks != null) {
				foreach (SoftMaskScript script in m_SoftMasks) {
					script.MaskArea = m_MaskArea;
				}
			}
		}

		public void SetFlag(int enumIndex)
		{
			StateFlags flag = (StateFlags)enumIndex;
			// Example: with the state Locked (2), SetFlag(1) makes 3, and UpdateState then draws
			// the selected-and-locked look.
			m_State |= flag;
			UpdateState();
		}

		public void UnsetFlag(int enumIndex)
		{
			StateFlags flag = (StateFlags)enumIndex;
			m_State &= ~flag;
			UpdateState();
		}

		protected abstract void UpdateState();
		protected abstract void SetGrayscale(float amount);

		#endregion
	}
}
