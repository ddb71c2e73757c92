/*
 * Shows the commanders as a horizontal strip of selectable thumbnails, in the same way the arena
 * view does. Init creates one item per commander id between two spacers. It locks each item whose
 * "commander_"-prefixed product exists but is not owned, selects the start index and subscribes to
 * purchase events. A purchase unlocks and force-selects the matching item and re-sorts the list.
 * Separate calls mark which commander is equipped, shown by a check icon, apart from the one that
 * is selected. CommanderComparer places unlocked items first and orders ties by the data store's
 * commander list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MGS;
using Battleship.Audio;
using Battleship.Data;
using MGS.Purchasing;

namespace Battleship.UI
{
	public class CommanderScrollView : NavbarScrollView<CommanderScrollItem>
	{
		private string[] m_Commanders;
		private Vector2 m_ChildSize = Vector2.zero;

		public override void Init(object prefab, System.Collections.IEnumerable commanderIds, int startIndex = -1)
		{
			m_Commanders = commanderIds as string[];

			if (m_ScrollItems == null) {
				m_ScrollItems = new CommanderScrollItem[m_Commanders.Length];
			}

			// Each item is one fifth of the viewport wide.
			m_ChildSize = new Vector2(viewport.rect.width / 5f, viewport.rect.height);

			CreateSpacer(m_ChildSize, content);
			for (int i = 0; i < m_Commanders.Length; i++) {
				string item = m_Commanders[i];

				CommanderScrollItem newItem = UnityEngine.Object.Instantiate((CommanderScrollItem)prefab, content);
				newItem.Init(i, item, viewport);

				newItem.Button.onClick.AddListener(() => { _OnItemClicked(newItem); });

				newItem.name = item;
				m_ScrollItems[i] = newItem;

				bool isLocked = false;
				// For example, id "ENG" looks up "commander_eng". No matching product means the
				// commander is free and stays unlocked.
				ProductMetadata purchaseTarget = IAPController.Instance.GetProductMetadata("commander_" + item.ToLower());
				if (purchaseTarget != null && !IAPController.Instance.IsOwned(purchaseTarget)) {
					isLocked = true;
				}
				// This overrides the lock that the item's own Init set from whether a sprite was
				// found.
				newItem.SetLocked(isLocked);
			}
			CreateSpacer(m_ChildSize, content);

			// This runs after the items are built because selection indexes m_ScrollItems
			// directly.
			SetSelectedIndex(startIndex);
			IAPController.Instance.OnPurchaseSucceeded += OnPurchaseSucceeded;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (IAPController.Instance != null) {
				IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
			}
		}

		private void OnPurchaseSucceeded(ProductMetadata product, bool isStartupCheck)
		{
			for (int i = 0; i < m_ScrollItems.Length; i++) {
				if (product.product_id == "commander_" + m_ScrollItems[i].GetItemId().ToLower()) {
					m_ScrollItems[i].SetLocked(false);
					// Forcing the click reselects the item even when it is already current, so
					// listeners are notified.
					_OnItemClicked(m_ScrollItems[i], true);
				}
			}
			Sort();
		}

		public void SetEquippedCommander(string commanderId)
		{
			for (int i = 0; i < m_ScrollItems.Length; i++) {
				// Every item is visited, so the check mark clears on all items except those whose
				// id equals commanderId.
				m_ScrollItems[i].SetEquiped(m_ScrollItems[i].Item.Equals(commanderId));
			}
		}

		public void SetSelectedCommander(string commanderId)
		{
			for (int i = 0; i < m_ScrollItems.Length; i++) {
				if (m_ScrollItems[i].Item.Equals(commanderId)) {
					// Selection goes through the click path, so an item that is already current is
					// not announced again.
					_OnItemClicked(m_ScrollItems[i], false);
				}
			}
		}

		public override void SetSelectedItem(CommanderScrollItem item)
		{
			for (int i = 0; i < m_Commanders.Length; i++) {
				// The item is selected only if its id is one of the commanders this view was built
				// with.
				if (m_Commanders[i].Equals(item.Item)) {
					_OnItemClicked(item, false);
				}
			}
		}

		protected override void _OnItemClicked(CommanderScrollItem item, bool forceUpdate = false)
		{
			// Clicking the current item again does nothing unless forceUpdate is set.
			if (forceUpdate == false && m_CurrentItem != null && m_CurrentItem.Equals(item)) {
				return;
			}

			m_PrevItem = m_CurrentItem;
			m_CurrentItem = item;
			m_CurrentItem.SetSelected(true);

			// The sound and deselection happen only when selection moves away from a different
			// item.
			if (m_PrevItem != null && m_PrevItem != m_CurrentItem) {
				AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true);
				m_PrevItem.SetSelected(false);
			}

			base._OnItemClicked(item, false);
		}

		public override void Sort()
		{
			Array.Sort(m_ScrollItems, new CommanderComparer());
			for (int i = 0; i < m_ScrollItems.Length; i++) {
				// Sibling index 0 belongs to the leading spacer, so items start at 1.
				m_ScrollItems[i].transform.SetSiblingIndex(i + 1);
			}
		}
	}

	public class CommanderComparer : IComparer<CommanderScrollItem>
	{
		private string[] commanderOrder;

		public CommanderComparer()
		{
			commanderOrder = Data.DataStore.ListPossibleCommanders();
		}

		private int OffsetOrder(CommanderScrollItem item1, CommanderScrollItem item2)
		{
			int offset1 = 0;
			int offset2 = 0;

			for (int i = 0; i < commanderOrder.Length; i++) {
				if (commanderOrder[i] == item1.Item) offset1 = i;
				if (commanderOrder[i] == item2.Item) offset2 = i;
			}

			// For the order [X, Y, Z], comparing Y with Z gives 1 - 2 = -1, so Y comes first. An
			// id not in the list counts as position 0.
			return offset1 - offset2;
		}

		public int Compare(CommanderScrollItem x, CommanderScrollItem y)
		{
			// Locked items always sort after unlocked ones, whatever their list position.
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
