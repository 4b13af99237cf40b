/*
 * Shows one scenario goal: its description, a status icon, a gradient-tinted progress slider and
 * one instantiated entry per reward. setObject builds the reward entries once and then calls
 * updateInfo, which can be called again later to refresh the goal's state. Once the rewards have
 * been received, the reward entries and heading are greyed out a single time.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkGoalPanel : UIEntry<IScenarioGoal>
	{
		[SerializeField]
		private Sprite todoSprite;
		[SerializeField]
		private Sprite doneSprite;
		[SerializeField]
		private Sprite failedSprite;
		
		[SerializeField]
		private TextMeshProUGUI label;

		[SerializeField]
		private TextMeshProUGUI progressLabel;
		[SerializeField]
		private RectTransform progressDisplay;
		[SerializeField]
		private Image image;
		[SerializeField]
		private Slider progressSlider;
		[SerializeField]
		private PaletteGradient sliderColorPaletteGradient;
		[SerializeField]
		private Color disabledRewardColor = Color.white * 0.6f;
		[SerializeField]
		private RectTransform rewardsPanel;
		[SerializeField]
		private TextMeshProUGUI rewardsHeading;

		/// <summary>
		/// Set once the reward entries have been greyed out, so later updateInfo calls skip the
		/// recolouring.
		/// </summary>
		private bool hasDisabledRewards = false;

		public override void setObject(IScenarioGoal goal)
		{
			base.setObject(goal);
			updateRewards();
			updateInfo();
		}

		void updateRewards()
		{
			var rewards = getObject().rewards;
			foreach (var reward in rewards)
			{
				// Each reward supplies its own prefab, so different reward types get different
				// entry classes.
				ParkGoalRewardEntry rewardGO = Instantiate(reward.getDisplayGO());
				rewardGO.setObject(reward);
				rewardGO.transform.SetParent(rewardsPanel, false);
			}

			// With no rewards, the heading is hidden and the panel stays empty.
			if (rewards.Count == 0)
			{
				rewardsHeading.gameObject.SetActive(false);
			}
		}

		public void updateInfo()
		{
			label.text = getObject().description;
			
			if (!hasDisabledRewards && getObject().hasReceivedRewards)
			{
				hasDisabledRewards = true;
				
				rewardsHeading.color = disabledRewardColor;
				foreach (var rewardEntry in rewardsPanel.GetComponentsInChildren<ParkGoalRewardEntry>())
				{
					rewardEntry.setRewardColor(disabledRewardColor);
				}
			}
			
			// A won goal shows as done, with a full slider and no progress text, whatever its
			// other flags say.
			if (getObject().hasBeenWon)
			{
				image.sprite = doneSprite;
				progressSlider.value = 1f;
				progressSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(1f);
				progressDisplay.gameObject.SetActive(false);
				return;
			}
				
			// Completed goals show as done, goals that can no longer be completed show as failed,
			// and the rest show as to-do.
			var sprite = doneSprite;
			if (getObject().isCompleted)
			{
				sprite = doneSprite;
			}
			else if (!getObject().canStillBeCompleted)
			{
				sprite = failedSprite;
			}
			else
			{
				sprite = todoSprite;
			}
			image.sprite = sprite;
			
			progressSlider.value = getObject().progress;
			// The fill colour is sampled from the gradient at the progress value; for example, 0.5
			// picks the gradient's midpoint.
			progressSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(progressSlider.value);

			var progressText = getObject().progressText;

			// Progress text is shown only for uncompleted goals that have non-empty text.
			progressDisplay.gameObject.SetActive(!getObject().isCompleted && !string.IsNullOrEmpty(progressText));
			progressLabel.text = progressText;
		}
	}
}
