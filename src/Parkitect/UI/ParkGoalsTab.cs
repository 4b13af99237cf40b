/*
 * Builds one goal panel per scenario goal under either the required or the optional list, shows
 * progress toward the required goals on a coloured slider, and offers a convert-to-sandbox button
 * once the scenario is won. OnEnable subscribes to the park's sandbox-conversion event and calls
 * refresh, which destroys and rebuilds every panel, recomputes which containers to show and, while
 * the scenario is unwon, listens for the scenario-won event. Both events call refresh again.
 * Update polls updateStatus on unscaled time: every 0.25 s in the scenario editor, where it also
 * rebuilds when the goal count changes, and every second otherwise. Converting needs a
 * confirmation window, then queues a command.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkGoalsTab : MonoBehaviour
    {
        public Button convertToSandboxButton;
		[SerializeField]
		private ParkGoalPanel goalPanelGO;
		[SerializeField]
		private RectTransform goalsPanel;
		[SerializeField]
		private RectTransform optionalGoalsPanel;
		[SerializeField]
		private TextMeshProUGUI optionalGoalsText;
		[SerializeField]
		private TextMeshProUGUI statusText;
		[SerializeField]
		private TextMeshProUGUI timeRestraintText;
		[SerializeField]
		private Slider statusSlider;
		[SerializeField]
		private PaletteGradient sliderColorPaletteGradient;
		[SerializeField]
		private RectTransform infoContainer;
		[SerializeField]
		private RectTransform parkGoalsContainer;
		[SerializeField]
		private RectTransform optionalGoalsContainer;

		/// <summary>
		/// Panels created by refresh; refresh destroys them all before creating new ones.
		/// </summary>
		private List<ParkGoalPanel> parkGoalPanels = new List<ParkGoalPanel>();

		private GoalsController goalsController;
        /// <summary>
        /// Time accumulator for polling; each poll subtracts the interval instead of zeroing, so
        /// any overshoot carries into the next period.
        /// </summary>
        private float timeSinceUpdate;
		private bool hasOptionalGoals;
		private bool hasParkGoals;
		/// <summary>
		/// Goal count at the last refresh; Update compares it against the controller to spot goals
		/// added or removed in the scenario editor.
		/// </summary>
		private int goalCount;

        private void Awake()
		{
			// Cached once; refresh and updateStatus read goals only through this instance.
			goalsController = GameController.Instance.park.scenario.goals;
		}

        private void OnEnable()
        {
			GameController.Instance.park.OnConvertedToSandbox += onParkConvertedToSandbox;

            // refresh already ends with updateStatus, so the timer is reset afterwards to keep the
            // first poll a full interval away.
            this.refresh();

            timeSinceUpdate = 0f;
		}

	    private void OnDisable()
	    {
            // OnScenarioWon is only subscribed inside refresh, but is always removed here.
            EventManager.Instance.OnScenarioWon -= this.onScenarioWon;
            GameController.Instance.park.OnConvertedToSandbox -= onParkConvertedToSandbox;
	    }

        private void refresh()
		{
			// Destroying the old panels lets refresh run repeatedly without duplicating them.
			foreach (ParkGoalPanel ggc in parkGoalPanels)
			{
				Destroy(ggc.gameObject);
			}
			parkGoalPanels.Clear();

			hasOptionalGoals = false;
			hasParkGoals = false;
			if (GameController.Instance.park.settings.goalsEnabled)
			{
				foreach (IScenarioGoal goal in goalsController.getGoals())
				{
					ParkGoalPanel panel = Instantiate(goalPanelGO);
					panel.setObject(goal);
					// Passing false keeps the prefab's local layout instead of preserving its
					// world position under the new parent.
					panel.transform.SetParent((goal.isOptional ? optionalGoalsPanel : goalsPanel), false);

					// OR-accumulated across goals; with goals disabled or an empty list both flags
					// stay false and both containers are hidden.
					hasOptionalGoals |= goal.isOptional;
					hasParkGoals |= !goal.isOptional;

					parkGoalPanels.Add(panel);
				}
			}

			hasParkGoals &= GameController.Instance.park.settings.goalsEnabled;
			hasOptionalGoals &= GameController.Instance.park.settings.goalsEnabled;
			parkGoalsContainer.gameObject.SetActive(hasParkGoals);
			optionalGoalsContainer.gameObject.SetActive(hasOptionalGoals);

			// Snapshot for the change check in Update.
			goalCount = goalsController.goalCount;

			Park park = GameController.Instance.park;
			if (!GameController.Instance.park.settings.isSandboxMode
			    && GameController.Instance.park.settings.goalsEnabled
                && park.scenario != null
                && park.scenario.goals.hasGoals)
			{
				bool hasWonScenario = park.scenario.goals.hasWonScenario;
				// Visible only after a win, and in multiplayer only for the master player.
				convertToSandboxButton.gameObject.SetActive(hasWonScenario
					&& (!CommandController.Instance.isInMultiplayerMode() || CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster()));
				if (!hasWonScenario)
				{
					// Removing before adding means repeated refreshes leave exactly one
					// subscription.
					EventManager.Instance.OnScenarioWon -= this.onScenarioWon;
					EventManager.Instance.OnScenarioWon += this.onScenarioWon;
				}
			}
			else
			{
				convertToSandboxButton.gameObject.SetActive(false);
			}

			updateStatus();
		}

		void Update()
		{
			if (GameController.Instance.isInScenarioEditor)
			{
				if (goalsController.goalCount != goalCount)
				{
					refresh();
				}
				else
				{
					if (timeSinceUpdate >= 0.25f)
					{
						updateStatus();
						// Example: at 0.27 s the poll runs and 0.02 s carries over.
						timeSinceUpdate = timeSinceUpdate - 0.25f;
					}
				}
			}
			else
			{
				if (timeSinceUpdate >= 1.0f)
				{
					updateStatus();
					timeSinceUpdate--;
				}
			}
            // Unscaled time keeps the polling rate independent of game speed and pause.
            timeSinceUpdate += Time.unscaledDeltaTime;
        }

		void updateStatus()
		{
			//only for single player mode, goals are checked on server side in multiplayer mode according to changes in goal progress, so this is to refresh goal status (show red stars, when not finished and yellow, when finished)
			if (!CommandController.Instance.isInMultiplayerMode())
			{
				goalsController.checkGoals();
			}

			foreach (var panel in parkGoalPanels)
			{
				panel.updateInfo();
			}

			// Also taken when only optional goals exist, since hasParkGoals counts required goals
			// only.
			if (!hasParkGoals)
			{
				statusText.text = I18N.GetString("There are no goals. Have fun!");
				timeRestraintText.gameObject.SetActive(false);
				statusSlider.gameObject.SetActive(false);
				return;
			}

			statusSlider.gameObject.SetActive(true);

			// A won scenario pins the slider full and colours it with the gradient's end.
			if (goalsController.hasWonScenario)
			{
                statusText.text = I18N.GetString("You have completed all goals!");
                timeRestraintText.gameObject.SetActive(false);
				statusSlider.value = 1f;
				statusSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(1f);
				return;
            }

            // The singular or plural form is picked from goalsController.goalCount, while the two
            // numbers are completed and total park goals.
            statusText.text = I18N.GetPluralString("Completed {0} out of {1} goal.", "Completed {0} out of {1} goals.", goalsController.goalCount, goalsController.getCompletedParkGoalCount(), goalsController.getParkGoalCount());
            statusSlider.value = goalsController.getProgress();
            // The fill colour samples the gradient at the progress value, e.g. 0.5 takes the
            // gradient's midpoint.
            statusSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(statusSlider.value);

            // A non-positive timeRestraint hides the hold-goals line.
            if (goalsController.timeRestraint <= 0)
            {
                timeRestraintText.gameObject.SetActive(false);
                return;
            }

            timeRestraintText.text = GlobalStrings.getHoldGoalsToWinString();
            timeRestraintText.gameObject.SetActive(true);
        }

		private void onScenarioWon()
		{
			this.refresh();
		}

		private void onParkConvertedToSandbox()
		{
			this.refresh();
		}

		public void onConvertToSandboxButtonClicked()
		{
			string confirmationString = I18N.GetString("This will make every ride, shop and deco object in the game available for research in this park");
			// The campaign note is added only when the park has a scenario with a guid that the
			// campaign recognises.
			if (GameController.Instance.park?.scenario?.guid != null 
			    && CampaignProgress.Instance.isCampaignScenario(GameController.Instance.park.scenario.guid))
			{
				confirmationString += "\n" + I18N.GetString("However, completing any goals in sandbox mode will not count towards your campaign progress.");
			}

			ConfirmationWindow.launch(confirmationString + "\n" + I18N.GetString("Do you want to continue?"), onConvertToSandboxConfirmed, null);
		}

		private void onConvertToSandboxConfirmed()
		{
			// The UI is rebuilt later through the park's OnConvertedToSandbox event, not here.
			CommandController.Instance.addCommand<ScenarioConvertToSandboxCommand>(new ScenarioConvertToSandboxCommand());
		}
	}
}
