/*
 * Defines a commander thumbnail in a scroll list: it loads the "{id}_THUMB" sprite and shows a
 * check mark when the commander is equipped. It maps the base class's state flags to button
 * sprite, lock icon and grayscale.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Battleship.UI
{
	public class CommanderScrollItem : ScrollItem<string>
	{
		private Image m_CheckIcon;

		public override void Init(int index, string item, RectTransform mask)
		{
			base.Init(index, item, mask);
			m_CheckIcon = transform.Find("Check").GetComponent<Image>();

			Sprite commanderTex = ResourceManager.LoadCommanderTexture(string.Format("{0}_THUMB", item));
			// When the commander's own sprite is missing, the ENG_THUMB sprite is shown instead.
			if (m_ItemTex != null) {
				m_ItemTex.sprite = commanderTex != null ? commanderTex : ResourceManager.LoadCommanderTexture("ENG_THUMB");
			}

			// A missing sprite locks the item, but the scroll view's Init then overwrites this
			// with the purchase-based lock state.
			SetLocked(commanderTex == null);
		}

		public void SetEquiped(bool state)
		{
			m_CheckIcon.gameObject.SetActive(state);
		}

		#region IScrollItem

		public override string GetItemId()
		{
			return m_Item;
		}
		#endregion

		#region WidgetStateSystem
		protected override void SetGrayscale(float amount)
		{
			int numMasks = m_SoftMasks.Length;
			for (int i = 0; i < numMasks; i++) {
				// Only the first soft mask whose GameObject has the same name as the thumbnail is
				// grayed, so other masked children keep their colour.
				if (m_SoftMasks[i].gameObject.name.Equals(m_ItemTex.gameObject.name)) {
					m_SoftMasks[i].GrayscaleAmount = amount;
					break;
				}
			}
		}

		protected override void UpdateState()
		{
			switch (m_State) {
				case StateFlags.Default:
					m_Button.image.sprite = m_DefaultSprite;
					m_LockIcon.gameObject.SetActive(false);
					SetGrayscale(0f);
					break;
				case StateFlags.Selected:
					m_Button.image.sprite = m_ActiveSprite;
					m_LockIcon.gameObject.SetActive(false);
					SetGrayscale(0f);
					break;
				case StateFlags.Locked:
					m_Button.image.sprite = m_LockedSprite;
					m_LockIcon.gameObject.SetActive(true);
					SetGrayscale(1f);
					break;
				// This case matches the value 3, which setting both the Selected and Locked flags
				// produces. Any other combination hits default and leaves the visuals unchanged.
				case StateFlags.Selected | StateFlags.Locked:
					m_Button.image.sprite = m_ActiveSprite;
					m_LockIcon.gameObject.SetActive(true);
					SetGrayscale(1f);
					break;
				default: break;
			}
		}

		#endregion
	}
}
