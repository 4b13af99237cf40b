/*
 * Reward entry that shows the reward name as a bullet line and recolours that label when the
 * rewards are marked as received.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkGoalRewardText : ParkGoalRewardEntry
	{
		[SerializeField]
		private TextMeshProUGUI label;

		public override void setObject(IScenarioGoalReward listObject)
		{
			base.setObject(listObject);
			label.text = ("• " + listObject.name);
		}

		public override void setRewardColor(Color color)
		{
			label.color = color;
		}
	}
}
