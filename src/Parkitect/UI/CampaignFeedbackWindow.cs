/*
 * Shows rating sliders and a comment box for the current scenario's campaign feedback, and writes
 * them back when the window closes. When the window is attached to a frame, the record is fetched
 * by scenario guid and the controls are filled from it. Each slider change refreshes its text
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CampaignFeedbackWindow : UIWindow
	{
		[SerializeField]
		private Slider difficultySlider;
		
		[SerializeField]
		private TextMeshProUGUI difficultyLabel;
		
		[SerializeField]
		private Slider funSlider;
		
		[SerializeField]
		private TextMeshProUGUI funLabel;

		[SerializeField]
		private TMP_InputField commentInputField;

		private CampaignFeedback.ScenarioFeedback feedback;
		
		public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
		{
			base.onAttachedToWindowFrame(windowFrame);
			windowFrame.OnClose += onWindowClose;
			
			// The record is kept in a field so the close handler writes to the same object that
			// was loaded.
			feedback = CampaignFeedback.Instance.getFeedback(GameController.Instance.park.scenario.guid);

			difficultySlider.value = feedback.difficultyRating;
			funSlider.value = feedback.funRating;
			commentInputField.text = feedback.comment;

			updateDifficultyRatingLabel();
			updateFunRatingLabel();
		}
		
		public void onDifficultyRatingChanged(float value)
		{
			updateDifficultyRatingLabel();
		}

		public void onFunRatingChanged(float value)
		{
			updateFunRatingLabel();
		}

		private void updateDifficultyRatingLabel()
		{
			// The slider value is truncated to an int. Only 0 through 4 have labels, and any other
			// value leaves the previous text in place.
			switch ((int) difficultySlider.value)
			{
				case 0:
					difficultyLabel.text = "Very Low";
					break;
				case 1:
					difficultyLabel.text = "Low";
					break;
				case 2:
					difficultyLabel.text = "Medium";
					break;
				case 3:
					difficultyLabel.text = "High";
					break;
				case 4:
					difficultyLabel.text = "Very High";
					break;
				default:
					break;
			}
		}
		
		private void updateFunRatingLabel()
		{
			switch ((int) funSlider.value)
			{
				case 0:
					funLabel.text = "Very Low";
					break;
				case 1:
					funLabel.text = "Low";
					break;
				case 2:
					funLabel.text = "Medium";
					break;
				case 3:
					funLabel.text = "High";
					break;
				case 4:
					funLabel.text = "Very High";
					break;
				default:
					break;
			}
		}

		protected void onWindowClose(UIWindowFrame window)
		{
			feedback.difficultyRating = (int)difficultySlider.value;
			feedback.funRating = (int)funSlider.value;
			feedback.comment = commentInputField.text;

			// The end money and play time are stored only the first time a won scenario is closed.
			// After that, finished is true and later closes keep the first values.
			if (GameController.Instance.park.scenario.goals.hasWonScenario && feedback.finished == false)
			{
				feedback.endMoney = GameController.Instance.park.parkInfo.money;
				feedback.requiredTime = ParkInfo.ParkTime;
				feedback.finished = GameController.Instance.park.scenario.goals.hasWonScenario;
			}

			// Runs on every close, so rating and comment edits are saved even when the scenario
			// was not won.
			CampaignFeedback.Instance.save();
		}
	}
}
