using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;

namespace Battleship.UI
{
	/// <summary>
	/// Large view of one commander: name, picture and lock; the abilities panel only shows in
	/// Commanders mode, and the opponent's picture is mirrored to face the player.
	/// </summary>
	public class CommanderDetails : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI m_NameLabel;
		[SerializeField] private Image m_Picture;
		[SerializeField] private GameObject m_LockIcon;
		[SerializeField] private GameObject m_AbilitiesPanel;

		public void ShowDetails(string commanderId, EGameMode mode, bool isPlayer = false, bool locked = false)
		{
			m_NameLabel.text = Utils.GetTranslation("General/Commander/" + commanderId);
			m_Picture.sprite = ResourceManager.LoadCommanderTexture(commanderId + "_BASE");
			m_Picture.transform.localScale = new Vector3(isPlayer ? 1f : -1f, 1f, 1f);
			m_LockIcon.SetActive(locked);
			m_AbilitiesPanel.SetActive(mode == EGameMode.Commanders);
		}

		public void Cleanup()
		{
			m_NameLabel.text = string.Empty;
			m_Picture.sprite = null;
			m_LockIcon.SetActive(false);
		}
	}
}
