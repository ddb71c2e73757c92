using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.Ranks;

namespace Battleship.UI
{
	/// <summary>
	/// The stars gained within the current rank, out of the stars the next rank needs; mission
	/// medals fly to MedalIcon.
	/// </summary>
	public class RankProgressBar : ProgressBar
	{
		[SerializeField] private Image m_MedalIcon;

		public Image MedalIcon { get { return m_MedalIcon; } }

		public void Init(User user)
		{
			int rank = RankSystem.GetRankFromStars(user.stars);
			ResetForRank(rank + 1);
			Value = user.stars - RankSystem.GetStarsForRank(rank);
		}

		/// <summary>
		/// Empties the bar for the climb to the given rank from the one before it.
		/// </summary>
		public void ResetForRank(int rank)
		{
			MaxValue = RankSystem.GetStarsForRank(rank) - RankSystem.GetStarsForRank(rank - 1);
			Value = 0f;
		}
	}
}
