/*
 * Lets the player view and equip a commander through two states, switched by m_SelectingCommander
 * and applied in _UpdateState. The viewing state shows the back and change buttons, and the
 * selecting state shows the scroll view with the cancel and lock buttons. Setup forces the shared
 * menu arguments into Commanders mode and marks the profile's equipped commander in the scroll
 * view. Locking in a commander changes only this menu's field; the profile is written later by
 * _SaveInfo when the menu hides or is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Battleship.UI.MenuSystem;
using Battleship.Data;
using MGS;
using MGS.Purchasing;

namespace Battleship.UI.MenuSystem
{
	public class CommanderSelectionMenu : Menu<CommanderSelectionMenu>
	{
		// Private Variables

		private MenuArgs m_MenuArgs = null;
		[SerializeField]
		private CommanderDetails m_CommanderDetails = null;

		[SerializeField]
		private CommanderScrollView m_CommanderScrollView = null;
		[SerializeField]
		private CommanderScrollItem m_CommanderScrollItemPrefab = null;

		[SerializeField]
		private Button m_BackButton = null;
		[SerializeField]
		private Button m_CommanderChangeButton = null;
		[SerializeField]
		private Button m_CancelChangeButton = null;
		[SerializeField]
		private Button m_CommanderLockButton = null;

		private string[] m_Commanders = null;
		private int m_DefaultIndex;
		private string m_CurrentSelectedCommander = null;
		private bool m_SelectingCommander = false;

		//==========================================================================
		public static void Show ( MenuArgs args )
		{
			Open ( args, MenuAnimator.EAnimation.NoOverride );
		}

		protected override void Setup ()
		{
			// When no new args are passed, the args from the previous open are kept.
			m_MenuArgs = ( m_BaseArgs != null ? m_BaseArgs as MenuArgs : m_MenuArgs );
			m_MenuArgs.SelectedGameMode = EGameMode.Commanders;

			m_SelectingCommander = false;

			m_DefaultIndex = 0;
			string equippedCommander = Singleton<AppController>.Instance.User.equipedCommanderId;
			// m_Commanders doubles as the first-time flag, so the handler is subscribed once. The
			// default index is found again from the profile on every open.
			if ( m_Commanders == null ) {

				m_Commanders = DataStore.ListPossibleCommanders();
				// If the equipped id is not in the list, the index stays 0 and the first commander
				// becomes current; if the id appears more than once, the last match wins.
				for ( int i = 0 ; i < m_Commanders.Length ; i++ ) {
					if ( equippedCommander == m_Commanders [ i ] ) {
						m_DefaultIndex = i;
					}
				}

				m_CommanderScrollView.OnItemClicked += _OnCommanderClicked;
				m_CommanderScrollView.Init ( m_CommanderScrollItemPrefab, m_Commanders, m_DefaultIndex );
				m_CurrentSelectedCommander = m_Commanders [ m_DefaultIndex ];

			} else {
				for ( int i = 0 ; i < m_Commanders.Length ; i++ ) {
					if ( equippedCommander == m_Commanders [ i ] ) {
						m_DefaultIndex = i;
					}
				}
				m_CurrentSelectedCommander = m_Commanders [ m_DefaultIndex ];
			}

			m_CommanderScrollView.SetEquippedCommander ( m_CurrentSelectedCommander );

			_UpdateState ();
		}
		//==========================================================================

		private void _OnCommanderClicked ( CommanderScrollItem obj )
		{
			// The lock button is enabled only for an unlocked commander that differs from the one
			// currently held.
			m_CommanderDetails.ShowDetails ( obj.Item, m_MenuArgs.SelectedGameMode, true, obj.Locked );
			m_CommanderLockButton.interactable = ( m_CurrentSelectedCommander != obj.Item && !obj.Locked );
		}
		//==========================================================================

		public static void Hide ()
		{
			// Saves before closing. OnDisable saves as well, but _SaveInfo clears the field after
			// writing, so the second call writes nothing.
			Instance._SaveInfo ();
			Close ( MenuAnimator.EAnimation.NoOverride );
		}

		//==========================================================================

		void OnDisable ()
		{
			_SaveInfo ();
		}

		private void _SaveInfo ()
		{
			// Clearing the field after the write means the profile is written at most once per
			// Setup; the write is skipped when no AppController instance exists.
			if ( m_CurrentSelectedCommander != null && Singleton<AppController>.Instance != null ) {
				Singleton<AppController>.Instance.User.SetEquipedCommander ( m_CurrentSelectedCommander );
				m_CurrentSelectedCommander = null;
			}
		}

		//==========================================================================

		private void _UpdateState ()
		{
			m_BackButton.gameObject.SetActive ( !m_SelectingCommander );
			m_CancelChangeButton.gameObject.SetActive ( m_SelectingCommander );
			m_CommanderChangeButton.gameObject.SetActive ( !m_SelectingCommander );
			m_CommanderLockButton.transform.parent.gameObject.SetActive ( m_SelectingCommander );
			m_CommanderScrollView.gameObject.SetActive ( m_SelectingCommander );
			// Compares the held commander with the scroll view's current item, so the lock button
			// starts disabled while the equipped commander is shown.
			m_CommanderLockButton.interactable = ( m_CurrentSelectedCommander != m_CommanderScrollView.CurrentScrollItem.Item );
		}

		//==========================================================================

		public void OnPurchaseButtonPressed ()
		{
			// The product id is "commander_" plus the current scroll item in lowercase.
			IAPController.Instance.Purchase("commander_" + m_CommanderScrollView.CurrentScrollItem.Item.ToLower ());
		}

		//==========================================================================

		public void OnCancelChangeButtonPressed ()
		{
			m_SelectingCommander = false;
			// Moves the scroll selection back to the held commander, dropping whatever the player
			// was browsing.
			m_CommanderScrollView.SetSelectedCommander ( m_CurrentSelectedCommander );
			_UpdateState ();
		}

		//==========================================================================

		public void OnChangeButtonPressed ()
		{
			m_SelectingCommander = true;
			_UpdateState ();
		}

		//==========================================================================

		public void OnLockCommanderClicked ()
		{
			m_SelectingCommander = false;
			// Commits the browsed commander in memory only; the profile is updated later by
			// _SaveInfo.
			m_CurrentSelectedCommander = m_CommanderScrollView.CurrentScrollItem.Item;
			m_CommanderScrollView.SetEquippedCommander ( m_CurrentSelectedCommander );

			_UpdateState ();
		}
	}
}
