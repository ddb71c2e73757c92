/*
 * Fills one player slot with either a CPU label and icon or a player name and rank badge. For a
 * remote player whose data is still loading, SetPlayerInfoAfterFetching blanks the slot and shows
 * a loading icon where the badge sits. It then returns SetPlayerInfo(User) as the callback to run
 * once the user arrives, and that callback removes the icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.GameSparks;
using TMPro;

namespace Battleship.UI
{
	public class PlayerPanel : MonoBehaviour
	{
		[SerializeField] private PlayerBadge m_PlayerBadge;
		[SerializeField] private TextMeshProUGUI m_PlayerNameLabel;
		[SerializeField] private LoadingIcon m_LoadingIconPrefab;
		[SerializeField] private Image m_CPUIcon;

		private LoadingIcon m_LoadingIcon;

		public void SetAIInfo()
		{
			m_PlayerNameLabel.text = Utils.GetTranslation("General/Text/CPU");
			m_CPUIcon.gameObject.SetActive(true);
			m_PlayerBadge.gameObject.SetActive(false);
		}

		public void SetPlayerInfo(string playerId, int rank)
		{
			m_PlayerNameLabel.text = playerId;
			m_CPUIcon.gameObject.SetActive(false);
			m_PlayerBadge.gameObject.SetActive(true);
			m_PlayerBadge.Init(rank);
		}

		public void SetPlayerInfo(User user)
		{
			if (user == null) {
				// A null user leaves the panel as it is, including any loading icon.
				return;
			}

			if (m_LoadingIcon != null) {
				Destroy(m_LoadingIcon.gameObject);
			}

			// Only the local app user shows the GameSparks display name; any other user is
			// labelled "Opponent".
			m_PlayerNameLabel.text = user.Equals(AppController.Instance.User) ? GameSparksService.Instance.playerDisplayName : "Opponent";
			m_CPUIcon.gameObject.SetActive(false);
			m_PlayerBadge.gameObject.SetActive(true);
			m_PlayerBadge.Init(user);
		}

		public Action<User> SetPlayerInfoAfterFetching()
		{
			m_CPUIcon.gameObject.SetActive(false);
			m_PlayerBadge.gameObject.SetActive(false);
			m_PlayerNameLabel.text = string.Empty;
			// A second call before the first result replaces the icon of the first.
			if (m_LoadingIcon != null) {
				Destroy(m_LoadingIcon.gameObject);
			}
			m_LoadingIcon = Instantiate(m_LoadingIconPrefab, transform);
			m_LoadingIcon.transform.localPosition = m_PlayerBadge.transform.localPosition;
			// The returned delegate is bound to this panel, so the fetch result updates this slot.
			return SetPlayerInfo;
		}
	}
}
