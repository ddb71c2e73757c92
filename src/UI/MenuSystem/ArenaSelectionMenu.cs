/*
 * Drives the arena picker. On the first open only, Setup loads the arena list and wires the scroll
 * view and both grid toggles. On every open it returns the selection to the first arena and picks
 * the grid type from the game mode. Clicking a scroll item updates the labels, the background, the
 * purchase and select buttons and the grid previews. The select button writes the chosen arena id,
 * with a suffix for the classic grid, into the shared menu arguments and opens the head-to-head
 * menu, while a locked arena offers the purchase button instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Battleship.UI.MenuSystem;
using Battleship.Data;
using MGS;
using MGS.Debugging;
using TMPro;
using MGS.Purchasing;
using System.Collections.Generic;
using Battleship.UI;
using System;

namespace Battleship.UI.MenuSystem
{
	public class ArenaSelectionMenu : Menu<ArenaSelectionMenu>
	{
		#region Inspector Variables
		[Header ( "Arena Selection Specific" )]
		[SerializeField]
		private TextMeshProUGUI m_ArenaNameLabel = null;
		[SerializeField]
		private TextMeshProUGUI m_ArenaDescriptionLabel = null;
		[SerializeField]
		private ArenaScrollItem m_ArenaScrollItemPrefab = null;
		[SerializeField]
		private ArenaScrollView m_ArenaScrollView = null;
		[SerializeField]
		private Button m_PurchaseButton = null;
		[SerializeField]
		private Button m_SelectArenaButton = null;
		[SerializeField]
		private GridSelectionItem m_ClassicGridType = null;
		[SerializeField]
		private GridSelectionItem m_CommandersGridType = null;
		#endregion

		#region Private Variables
		private MenuArgs m_MenuArgs = null;
		/// <summary>
		/// Holds either "classic" or "enhanced" and is only set through _OnGridTypeSelected;
		/// OnArenaSelectedClicked reads it to decide whether the arena id gets the classic suffix.
		/// </summary>
		private string m_SelectedGridType = null;
		/// <summary>
		/// Stays null until the first Setup, so it also marks whether the scroll view and click
		/// handlers are already wired; wiring them again on a later open would run the click
		/// handler more than once per click.
		/// </summary>
		private string[] m_Arenas;
		private Vector2 m_ChildSize = Vector2.zero;
		Dictionary<string, Sprite> m_CachedArenas = new Dictionary<string, Sprite> ();
		#endregion
		//==========================================================================
		#region Public Static Functions
		public static void Show ( MenuArgs args = null )
		{
			Open ( args, MenuAnimator.EAnimation.NoOverride );
		}

		//==========================================================================

		public static void Hide ()
		{
			Close ( MenuAnimator.EAnimation.NoOverride );
		}
		#endregion

		protected override void Setup ()
		{
			m_MenuArgs = m_BaseArgs as MenuArgs;

			// Every open starts at the first arena, because nothing in Setup changes this index.
			int index = 0;
			if ( m_Arenas == null ) {
				m_Arenas = DataStore.ListPossibleArenas ();

				m_ArenaScrollView.OnItemClicked += _UpdateArenaDetails;

				m_ClassicGridType.Init ( "classic", _OnGridTypeSelected );
				m_CommandersGridType.Init ( "enhanced", _OnGridTypeSelected );
				m_ArenaScrollView.Init ( m_ArenaScrollItemPrefab, m_Arenas, index );
			} else {
				m_ArenaScrollView.SetSelectedIndex ( index );
			}

			// Any mode other than Classic maps to the enhanced grid, so Commanders mode starts on
			// the enhanced grid.
			_OnGridTypeSelected ( m_MenuArgs.SelectedGameMode == EGameMode.Classic ? "classic" : "enhanced" );

			m_ArenaScrollView.Sort ();
		}

		//==========================================================================

		private void _OnGridTypeSelected ( string type )
		{
			m_SelectedGridType = type;
			// For the two known strings exactly one toggle ends up selected; any other string
			// leaves both deselected.
			m_ClassicGridType.SetSelected ( type.Equals ( "classic" ) );
			m_CommandersGridType.SetSelected ( type.Equals ( "enhanced" ) );
		}

		//==========================================================================
		// This is triggered by clicking on the scroll view items
		private void _UpdateArenaDetails ( ArenaScrollItem item = null )
		{
			string arenaID = item.GetItemId ();

			m_ArenaNameLabel.text = Utils.GetTranslation ( "General/Arena/" + arenaID );

			Singleton<GameController>.Instance.SetArenaBackground ( arenaID, true );

			// Update purchase button
			m_PurchaseButton.gameObject.SetActive ( item.Locked );
			if ( item.Locked ) {
				// The product id is "arena_" plus the scroll view's current item in lowercase, so
				// item "Reef" gives "arena_reef", the same id that OnPurchaseButtonClicked buys.
				ProductMetadata meta = IAPController.Instance.GetProductMetadata ( "arena_" + m_ArenaScrollView.CurrentScrollItem.Item.ToLower () );
				m_PurchaseButton.transform.GetChild ( 0 ).GetComponent<TextMeshProUGUI> ().text = IAPController.Instance.GetLocalizedPriceString ( meta );
			}
			// Update select button
			m_SelectArenaButton.interactable = !item.Locked;

			// Update grid button overlay to hide disabled item
			if ( m_MenuArgs.SelectedGameMode == EGameMode.Classic ) {
				m_ClassicGridType.SetDisabled ( item.Locked );
				m_ClassicGridType.UpdateArenaDetails ( item.Item );
				m_CommandersGridType.gameObject.SetActive ( false );

			} else if ( m_MenuArgs.SelectedGameMode == EGameMode.Commanders ) {
				m_CommandersGridType.gameObject.SetActive ( true );
				m_CommandersGridType.UpdateArenaDetails ( item.Item );

				// Update both grid types
				m_ClassicGridType.SetDisabled ( item.Locked );
				string arenaName = item.Item + "Classic";
				m_ClassicGridType.UpdateArenaDetails ( arenaName );

				m_CommandersGridType.SetDisabled ( item.Locked );
			}
		}
		//==========================================================================

		private Sprite _LoadArenaBackground ( string name )
		{
			Sprite sprite = null;
			if ( m_CachedArenas.ContainsKey ( name ) ) {
				try {
				m_CachedArenas.TryGetValue ( name, out sprite );

				} catch ( Exception ) {
					M.LogErrorF ( "UI.ArenaSelectionMenu", "Error fetching cached element {0}. Reloading from resources.", name );
				}

			} else {
				sprite = ResourceManager.LoadArenaTexture ( name );

			}

			return sprite;
		}

		//==========================================================================

		public void OnPurchaseButtonClicked ()
		{
			M.LogF ( "UI.ArenaSelectionMenu", "Clicked purchase button for arena {0}", m_ArenaScrollView.CurrentScrollItem.Item );
			IAPController.Instance.Purchase ( "arena_" + m_ArenaScrollView.CurrentScrollItem.Item.ToLower () );
		}

		//==========================================================================

		public void OnArenaSelectedClicked ()
		{
			// A classic grid choice appends "Classic", so item "Reef" becomes "ReefClassic", while
			// the enhanced grid keeps the bare item; the result travels to HeadToHeadMenu in the
			// shared args.
			string arenaID = m_ArenaScrollView.CurrentScrollItem.Item;
			if ( m_SelectedGridType == "classic" ) {
				arenaID += "Classic";
			}
			m_MenuArgs.SelectedArenaId = arenaID;

			HeadToHeadMenu.Show ( m_MenuArgs );
		}

		//==========================================================================

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
		}

		//==========================================================================	

		void OnDisable ()
		{
			_CleanUp ();
		}

		//==========================================================================

		private void _CleanUp ()
		{
			m_CachedArenas.Clear ();
		}
	}
}
