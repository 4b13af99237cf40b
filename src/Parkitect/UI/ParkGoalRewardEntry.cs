/*
 * Base list entry for a goal reward. setRewardColor does nothing here and is overridden by entries
 * whose text can be tinted.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkGoalRewardEntry : UIEntry<IScenarioGoalReward>
	{
		public virtual void setRewardColor(Color color)
		{
		}
	}
}
