/*
 * Shows a player's rank as a number, a badge sprite and a row of star images. Init either takes
 * the rank directly or derives it from a user's total stars through the rank system. SetBadge
 * picks the sprite name and star count from the rank and turns on that many stars after hiding
 * them all.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;
using Battleship.GameSparks;
using Battleship.Ranks;
using MGS;
using MGS.Debugging;

namespace Battleship.UI
{
	public class PlayerBadge : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI m_RankLabel;
		[SerializeField] private Image m_Badge;
		[SerializeField] private Image[] m_Stars;

		private int m_BadgeStars;

		public Image Badge { get { return m_Badge; } }
		public TextMeshProUGUI RankLabel { get { return m_RankLabel; } }

		public int BadgeStars { get { return m_BadgeStars; } }

		private void Awake()
		{
		}

		public void SetLabel(int rank)
		{
			m_RankLabel.text = rank.ToString();
		}

		public void SetBadge(int rank)
		{
			string badgeName = Utils.GetBadgeNameForRank(rank);
			Sprite badgeTex = ResourceManager.LoadBadgeTexture(badgeName);

			// A missing sprite is only logged, and the badge is still given the null sprite.
			if (badgeTex == null) {
				M.LogWarningF("UI.PlayerBadge", "Error loading badge texture for {0}", badgeName);
			}

			m_Badge.sprite = badgeTex;
			m_BadgeStars = Utils.GetBadgeStarsForRank(rank);

			// All stars are hidden first so a lower rank does not keep stars from an earlier call.
			_ResetStars();
			for (int i = 0; i < m_BadgeStars; i++) {
				m_Stars[i].gameObject.SetActive(true);
			}
		}

		public void Init(int playerRank)
		{
			SetLabel(playerRank);
			SetBadge(playerRank);
		}

		public void Init(User user)
		{
			int totalStars = user.stars;
			// The rank is computed from the user's accumulated stars rather than read from the
			// user.
			int rank = RankSystem.GetRankFromStars(totalStars);

			Init(rank);
		}

		private void _ResetStars()
		{
			for (int i = 0; i < m_Stars.Length; i++) {
				m_Stars[i].gameObject.SetActive(false);
			}
		}

	}
}
