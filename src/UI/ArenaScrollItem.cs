using UnityEngine;
using TMPro;

namespace Battleship.UI
{
	/// <summary>
	/// Arena item: the arena's picture and translated name; the scroll view sets its lock from
	/// the store.
	/// </summary>
	public class ArenaScrollItem : ScrollItem<string>
	{
		[SerializeField] private TextMeshProUGUI m_NameLabel;

		public override void Init(int index, string item, RectTransform mask)
		{
			base.Init(index, item, mask);
			m_ItemTex.sprite = ResourceManager.LoadArenaTexture(item);
			m_NameLabel.text = Utils.GetTranslation("General/Arena/" + item);
		}

		public override string GetItemId()
		{
			return m_Item;
		}

		protected override void SetGrayscale(float amount)
		{
			for (int i = 0; i < m_SoftMasks.Length; i++) {
				m_SoftMasks[i].GrayscaleAmount = amount;
			}
		}

		protected override void UpdateState()
		{
			m_Button.image.sprite = Selected ? m_ActiveSprite : (Locked ? m_LockedSprite : m_DefaultSprite);
			m_LockIcon.gameObject.SetActive(Locked);
			SetGrayscale(Locked ? 1f : 0f);
		}
	}
}
