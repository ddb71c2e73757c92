using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Missions;

namespace Battleship.UI
{
	/// <summary>
	/// One mission: its description and progress out of its target. Child 0 is the content that
	/// slides when the mission is replaced.
	/// </summary>
	public class MissionProgressBar : ProgressBar
	{
		[SerializeField] private TextMeshProUGUI m_DescriptionLabel;
		[SerializeField] private TextMeshProUGUI m_ProgressLabel;
		[SerializeField] private TextMeshProUGUI m_RewardLabel;
		[SerializeField] private Image m_MedalIcon;

		private Mission m_Mission;

		public Mission Mission { get { return m_Mission; } }
		public Image MedalIcon { get { return m_MedalIcon; } }

		/// <summary>
		/// animate fills the bar from empty; showReward shows the stars the mission pays.
		/// </summary>
		public void Init(Mission mission, bool animate, bool showReward = false)
		{
			m_Mission = mission;
			m_DescriptionLabel.text = mission.description;
			m_RewardLabel.text = "+" + mission.starsReward;
			m_RewardLabel.gameObject.SetActive(showReward);
			MaxValue = mission.target;
			Value = animate ? 0f : mission.progress;
			if (animate) {
				LeanTween.value(gameObject, 0f, mission.progress, 0.5f).setOnUpdate((float val) => { Value = val; });
			}
		}

		protected override void UpdateFill()
		{
			base.UpdateFill();
			m_ProgressLabel.text = string.Format("{0}/{1}", Mathf.RoundToInt(Value), Mathf.RoundToInt(MaxValue));
		}
	}
}
