/*
 * Shows the purchasable arenas as a horizontal strip of selectable thumbnails and keeps their lock
 * state in step with in-app purchases. Init builds one item per arena name between two spacers,
 * locks the ones tied to an unowned product, selects the start index and subscribes to purchase
 * events. A purchase unlocks and force-selects the matching item, then Sort moves locked items
 * behind unlocked ones. ArenaComparer sets that order, and ties follow the order of the data
 * store's arena list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship.Audio;
using MGS;
using MGS.Purchasing;

namespace Battleship.UI
{
	public class ArenaScrollView : NavbarScrollView<ArenaScrollItem>
	{
		private string[] m_Arenas;
		private Vector2 m_ChildSize = Vector2.zero;

		public override void Init(object prefab, System.Collections.IEnumerable arenas, int startIndex)
		{
			m_Arenas = arenas as string[];

			if (m_ScrollItems == null) {
				m_ScrollItems = new ArenaScrollItem[m_Arenas.Length];
			}

			// Each item is one fifth of the viewport wide, so about five fit across.
			m_ChildSize = new Vector2(viewport.rect.width / 5f, viewport.rect.height);

			CreateSpacer(m_ChildSize, content);
			for (int i = 0; i < m_Arenas.Length; i++) {
				ArenaScrollItem newItem = UnityEngine.Object.Instantiate((ArenaScrollItem)prefab, content);
				newItem.Init(i, m_Arenas[i], viewport);

				newItem.Button.onClick.AddListener(() => { _OnItemClicked(newItem); });

				newItem.name = m_Arenas[i];
				m_ScrollItems[i] = newItem;

				bool isLocked = false;
				// The product id is "arena_" plus the lowercased name, so "Pacific" looks up
				// "arena_pacific". An arena with no matching product stays unlocked; only an
				// existing product that is not owned locks it.
				ProductMetadata purchaseTarget = IAPController.Instance.GetProductMetadata("arena_" + m_Arenas[i].ToLower());
				if (purchaseTarget != null && !IAPController.Instance.IsOwned(purchaseTarget)) {
					isLocked = true;
				}
				newItem.SetLocked(isLocked);
			}
			CreateSpacer(m_ChildSize, content);

			// This runs after every item exists because it indexes m_ScrollItems and raises the
			// selection event.
			SetSelectedIndex(startIndex);
			IAPController.Instance.OnPurchaseSucceeded += OnPurchaseSucceeded;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// The guard skips unsubscribing when no controller instance exists.
			if (IAPController.Instance != null) {
				IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
			}
		}

		private void OnPurchaseSucceeded(ProductMetadata product, bool isStartupCheck)
		{
			for (int i = 0; i < m_Arenas.Length; i++) {
				if (product.product_id == "arena_" + m_ScrollItems[i].GetItemId().ToLower()) {
					m_ScrollItems[i].SetLocked(false);
					// forceUpdate reselects the item even if it is already current, so listeners
					// hear about the newly unlocked arena.
					_OnItemClicked(m_ScrollItems[i], true);
				}
			}
			// The unlocked item now sorts among the other unlocked items.
			Sort();
		}

		public void SetSelectedArena(Data.Descriptor.ArenaDesc arena)
		{
			for (int i = 0; i < m_ScrollItems.Length; i++) {
				if (m_ScrollItems[i].Item.Equals(arena)) {
					_OnItemClicked(m_ScrollItems[i]);
				}
			}
		}

		public override void SetSelectedItem(ArenaScrollItem item)
		{
			for (int i = 0; i < m_Arenas.Length; i++) {
				if (m_Arenas[i].Equals(item.Item)) {
					_OnItemClicked(item, false);
				}
			}
		}

		protected override void _OnItemClicked(ArenaScrollItem item, bool forceUpdate = false)
		{
			// A repeat click on the current item is ignored unless forced.
			if (forceUpdate == false && m_CurrentItem != null
				&& m_CurrentItem.Equals(item)) {
				return;
			}

			m_PrevItem = m_CurrentItem;
			m_CurrentItem = item;
			m_CurrentItem.SetSelected(true);

			// The sound plays and the old highlight clears only when selection moves from one item
			// to another, not on the first selection.
			if (m_PrevItem != null && m_PrevItem != m_CurrentItem) {
				m_PrevItem.SetSelected(false);
				AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true);
			}

			base._OnItemClicked(item);
		}

		public override void Sort()
		{
			Array.Sort(m_ScrollItems, new ArenaComparer());
			for (int i = 0; i < m_ScrollItems.Length; i++) {
				// The offset of one skips the leading spacer at sibling index 0.
				m_ScrollItems[i].transform.SetSiblingIndex(i + 1);
			}
		}
	}

	/// <summary>
	/// Sorts unlocked items before locked ones. Within each group, items follow their position in
	/// DataStore.ListPossibleArenas.
	/// </summary>
	public class ArenaComparer : IComparer<ArenaScrollItem>
	{
		private string[] arenaOrder;

		public ArenaComparer()
		{
			arenaOrder = Data.DataStore.ListPossibleArenas();
		}

		private int OffsetOrder(ArenaScrollItem item1, ArenaScrollItem item2)
		{
			int offset1 = 0;
			int offset2 = 0;

			for (int i = 0; i < arenaOrder.Length; i++) {
				if (arenaOrder[i] == item1.Item) offset1 = i;
				if (arenaOrder[i] == item2.Item) offset2 = i;
			}

			// With the order [A, B, C], comparing C with A gives 2 - 0 = 2, so C sorts after A. A
			// name not in the list counts as position 0.
			return offset1 - offset2;
		}

		public int Compare(ArenaScrollItem x, ArenaScrollItem y)
		{
			if (x.Locked != y.Locked) {
				if (x.Locked && !y.Locked)
					return 1;
				else
					return -1;
			} else {
				return OffsetOrder(x, y);
			}
		}
	}
}
