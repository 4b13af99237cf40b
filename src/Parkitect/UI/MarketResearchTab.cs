/*
 * Drives the market research tab. A runtime dropdown sets the duration of a draft campaign, whose
 * cost and reach are shown, and the start button queues a command to run a campaign. Campaign
 * runner events swap in the running campaign and, when it ends, display its results. Two campaign
 * objects are kept: the draft holds the chosen runtime, and the running one feeds the countdown
 * and progress slider every frame. Runner events are subscribed in OnEnable and removed in
 * OnDisable, so a hidden tab stops reacting.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	internal class MarketResearchTab : MonoBehaviour
	{
		[SerializeField] private RectTransform resultsPanel;
		[SerializeField] private TMPro.TMP_Dropdown runtimeDropdown;

		[SerializeField] private TMPro.TextMeshProUGUI reachLabel;

		[SerializeField] private TMPro.TextMeshProUGUI costsLabel;
		[SerializeField] private Slider nextResultsInSlider;
		[SerializeField] private TMPro.TextMeshProUGUI nextResultsInLabel;

		[SerializeField] private TMPro.TextMeshProUGUI lastResearchLabel;

		[SerializeField] private TMPro.TextMeshProUGUI populationLabel;

		[SerializeField] private Button startButton;
		[SerializeField] private TMPro.TextMeshProUGUI startButtonText;

		//graphs
		[SerializeField] private GraphController satisfactionGraph;
		[SerializeField] private GraphController pricesGraph;
		[SerializeField] private GraphController intensityPreferenceGraph;
		[SerializeField] private GraphController hungerGraph;
		[SerializeField] private GraphController thirstGraph;
		[SerializeField] private GraphController cleanlinessGraph;
		[SerializeField] private GraphController decorationGraph;
		[SerializeField] private GraphController vandalismGraph;

		//thoughts
		[SerializeField] private ThoughtsController thoughtsController; 

		/// <summary>
		/// Draft campaign that is never started; it only supplies runtime options, cost and reach.
		/// </summary>
		private MarketResearchCampaign research;
		/// <summary>
		/// Campaign currently running, or null. It decides the start button state and whether the
		/// countdown is shown.
		/// </summary>
		private MarketResearchCampaign runningResearch;

		private GameController gameController
		{
			get { return GameController.Instance; }
		}

		public void Awake()
		{
			// Picks up a campaign that is already running when the tab is created.
			runningResearch = gameController.park.campaignRunner.runningCampaigns
				.OfType<MarketResearchCampaign>().FirstOrDefault();
			research = new MarketResearchCampaign();
		}

		private void OnEnable()
		{
			runtimeDropdown.ClearOptions();
			// Dropdown index i stands for getRuntimes()[i], which onRuntimeSelected relies on.
			runtimeDropdown.AddOptions(research.getRuntimes().Select(r => TextUtility.formatTimespan(r)).ToList());

			runtimeDropdown.value = 0;
			// Setting the value alone may not raise the dropdown callback, so the draft runtime
			// and labels are updated directly.
			onRuntimeSelected(0);

			if (gameController.park.lastMarketResearchResults != null)
				refreshResearchResults(gameController.park.lastMarketResearchResults);
			else
				resultsPanel.gameObject.SetActive(false);

			// Looked up again because a campaign may have started or ended while the tab was
			// disabled and not listening to events.
			runningResearch = gameController.park.campaignRunner.runningCampaigns
				.OfType<MarketResearchCampaign>().FirstOrDefault();

			refreshStartButton();
			refreshResearchInfoLabels();

			refreshTimeLabels();
			gameController.park.campaignRunner.OnCampaignStart += onCampaignStart;
			gameController.park.campaignRunner.OnCampaignEnd += onCampaignEnd;

			nextResultsInSlider.gameObject.SetActive(runningResearch != null);
		}

		private void OnDisable()
		{
			gameController.park.campaignRunner.OnCampaignStart -= onCampaignStart;
			gameController.park.campaignRunner.OnCampaignEnd -= onCampaignEnd;
		}

		// Update is called once per frame
		void Update()
		{
			refreshTimeLabels();
		}

		public void onStart()
		{
			// A local campaign is set immediately so the button shows the researching state before
			// the queued command runs. onCampaignStart replaces it when the runner raises its
			// start event.
			runningResearch = new MarketResearchCampaign();
			runningResearch.setRunTime(research.runTime);
			CommandController.Instance.addCommand(new ResearchStartMarketResearchCampaignCommand(research.runTime));

			refreshTimeLabels();
			refreshStartButton();
		}

		public void onRuntimeSelected(int index)
		{
			// index must be within the runtime list that filled the dropdown.
			research.setRunTime(research.getRuntimes()[index]);
			refreshResearchInfoLabels();
		}

		private void onCampaignStart(AbstractCampaign campaign)
		{
			if (campaign is MarketResearchCampaign m)
			{
				runningResearch = m;

				refreshStartButton();
				refreshResearchInfoLabels();
				refreshTimeLabels();
			}
		}

		private void onCampaignEnd(AbstractCampaign campaign)
		{
			if (campaign is MarketResearchCampaign m)
			{
				refreshResearchResults(m.results);
				runningResearch = null;

				refreshStartButton();
				refreshResearchInfoLabels();
				refreshTimeLabels();
			}
		}

		private void refreshResearchResults(MarketResearchCampaign.ResearchResults results)
		{
			resultsPanel.gameObject.SetActive(true);
			lastResearchLabel.text = TextUtility.formatDate(results.researchedAt);
			populationLabel.text = results.population.ToString();

			satisfactionGraph.setSource(results.overallSatisfaction);
			pricesGraph.setSource(results.priceSatisfaction);
			intensityPreferenceGraph.setSource(results.intensityDistribution);
			hungerGraph.setSource(results.hunger);
			thirstGraph.setSource(results.thirst);
			cleanlinessGraph.setSource(results.cleanlinessSatisfaction);
			decorationGraph.setSource(results.decorationSatisfaction);
			vandalismGraph.setSource(results.vandalism);
			thoughtsController.setThoughts(results.thoughts);
		}

		private void refreshTimeLabels()
		{
			nextResultsInSlider.gameObject.SetActive(runningResearch != null);
			if (runningResearch != null)
			{
				// Remaining time is runTime minus runningFor.
				nextResultsInLabel.text = TextUtility.formatTimespan(runningResearch.runTime - runningResearch.runningFor);
				// Fraction of the runtime elapsed. For example, a runTime of 100 with runningFor
				// 25 gives 0.25.
				nextResultsInSlider.value = (1f / runningResearch.runTime) * runningResearch.runningFor;
			}
			else
			{
				nextResultsInLabel.text = "-";
			}

			// This runs every frame and overwrites lastResearchLabel with the time since the last
			// research, replacing the date written in refreshResearchResults.
			if (gameController.park.lastMarketResearchResults != null)
			{
				lastResearchLabel.text =
					TextUtility.formatTimespan(ParkInfo.ParkTime - gameController.park.lastMarketResearchResults
						.researchedAt);
			}
			else
			{
				lastResearchLabel.text = "-";
			}
		}

		private void refreshStartButton()
		{
			if (runningResearch != null)
			{
				startButton.interactable = false;
				startButtonText.text = I18N.GetString("Researching...");
			}
			else
			{
				startButton.interactable = true;
				startButtonText.text = I18N.GetString("Start");
			}
		}

		private void refreshResearchInfoLabels()
		{
			// Cost and reach come from the draft campaign, so they follow the dropdown rather than
			// any running campaign.
			costsLabel.text = TextUtility.formatMoney(research.getCost());
			reachLabel.text = TextUtility.formatPercentage(research.reach());
		}
	}
}
