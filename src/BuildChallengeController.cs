/*
 * Shows and updates the checklist panel for build challenge scenarios. Awake hides the panel and
 * waits for the park to start playing. When play starts, OnStartPlaying shows the panel only for a
 * BuildChallengeScenario. It then subscribes to scenery, built-or-destroyed-object and
 * tracked-ride-stat events, but only for the goals that scenario actually sets. Each of those
 * events leads back to updateSceneryBudgetLimitUI, which rebuilds the whole text from the
 * scenario's current state. On park load, rides that the scenario's research rules mark as
 * unlocked, but that have no prefab, get a temporary unlock.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BuildChallengeController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI sceneryBudgetLimitText;
    [SerializeField] private Toggle blueprintsToggle;

    void Awake()
    {
        // The rest of Awake still runs after deactivation, so the start-playing hook is in place
        // while the panel stays hidden.
        gameObject.SetActive(false);
        EventManager.Instance.OnStartPlayingPark += OnStartPlaying;
        InternalEventManager.Instance.OnParkDeserialized += onParkDeserialized;
    }

    void OnDestroy()
    {
        AssetManager.Instance.unregisterReferencedOrSerializedMonoBehavioursWithoutDLCInstalled();
        // When the game is quitting, the unsubscriptions are skipped. Removing a handler that was
        // never added is a no-op in C#, so the list below can safely cover every conditional
        // subscription.
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
            
        GameController.Instance.OnSerializedMonobehaviourAdded -= onSerializedMonobehavioursChanged;
        GameController.Instance.OnSerializedMonobehaviourRemoved -= onSerializedMonobehavioursChanged;
        InternalEventManager.Instance.OnTrackedRideStatsChanged -= onTrackedrideStatsChanged;
        InternalEventManager.Instance.OnParkDeserialized -= onParkDeserialized;
        InternalEventManager.Instance.OnObjectBuilt -= onObjectBuilt;
        InternalEventManager.Instance.OnObjectDestructed -= onObjectBuilt;
        EventManager.Instance.OnStartPlayingPark -= OnStartPlaying;
    }

    private void OnStartPlaying()
    {
        // The panel is shown for build challenges only, and the blueprints toggle is disabled only
        // for build challenges.
        gameObject.SetActive(GameController.Instance.park.scenario is BuildChallengeScenario);
        blueprintsToggle.interactable = !(GameController.Instance.park.scenario is BuildChallengeScenario);

        if (GameController.Instance.park.scenario is BuildChallengeScenario)
        {
            var scenario = GameController.Instance.park.scenario as BuildChallengeScenario;
            if (scenario.hasSceneryBudgetLimit || scenario.sceneryThemeCountLimit!=0)
            {
                sceneryBudgetLimitText.gameObject.SetActive(true);
                // Scenery changes are watched only when a scenery budget or a theme-count limit
                // exists, because only those lines depend on placed Deco.
                GameController.Instance.OnSerializedMonobehaviourAdded += onSerializedMonobehavioursChanged;
                GameController.Instance.OnSerializedMonobehaviourRemoved += onSerializedMonobehavioursChanged;
            }
            else
            {
                sceneryBudgetLimitText.gameObject.SetActive(false);
            }
            if (scenario.isFlatRideBuildChallenge) {
                InternalEventManager.Instance.OnObjectBuilt += onObjectBuilt;
                // Destroying an object uses the same handler as building one, so removing a flat
                // ride also refreshes the requirement.
                InternalEventManager.Instance.OnObjectDestructed += onObjectBuilt;
            }
            // Stat events are hooked for drop, intensity, length, speed or inversion goals.
            if(scenario.rideMinDropHeight>0 || scenario.rideMinIntensity>0f || scenario.rideMinLength > 0f || scenario.rideMinSpeed > 0 || scenario.rideMinInversionsCount > 0)
                InternalEventManager.Instance.OnTrackedRideStatsChanged += onTrackedrideStatsChanged;
                
            // Draws the initial checklist immediately instead of waiting for the first change
            // event.
            updateSceneryBudgetLimitUI();
        }
    }

    private void onParkDeserialized()
    {
        if (GameController.Instance.park.scenario is BuildChallengeScenario) {
            var scenario = GameController.Instance.park.scenario as BuildChallengeScenario;
            foreach (ResearchRule rule in scenario.research.getRules())
            {
                //Scenario allows rides but the ride was not unlocked.
                if (rule.isUnlocked && AssetManager.Instance.getPrefab(rule.name) == null)
                {
                    AssetManager.Instance.temporaryUnlock(rule.name);
                }
            }
        }
    }

    private void onTrackedrideStatsChanged(TrackedRide trackedRide)
    {
        updateSceneryBudgetLimitUI();
    }

    private void onSerializedMonobehavioursChanged(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        if (serializedMonoBehaviour is Deco)
        {
           // The refresh is queued on this GameObject through DelayedExecution with zero delay,
           // instead of running inside the event callback.
           DelayedExecution.add(gameObject, updateSceneryBudgetLimitUI, 0f);
        }
    }

    private void onObjectBuilt(BuildableObject buildableObject)
    {
        if (buildableObject is FlatRide)
        {
            DelayedExecution.add(gameObject, updateSceneryBudgetLimitUI, 0f);
        }
    }

    /// <summary>
    /// Precondition: the park's scenario must be a BuildChallengeScenario, otherwise the `as` cast
    /// leaves scenario null. The method clears the text and appends one bullet per goal the
    /// scenario sets. A "\n\n" separator goes before each bullet except the first, and any
    /// requirement not yet met is wrapped in red.
    /// </summary>
    private void updateSceneryBudgetLimitUI()
    {
        BuildChallengeScenario scenario = (GameController.Instance.park.scenario as BuildChallengeScenario);
        sceneryBudgetLimitText.text = "";
        if (scenario.hasSceneryBudgetLimit)
        {
            // Example: a limit of 1000 with 1200 already used gives budgetLeft -200, so the line
            // turns red.
            float budgetLeft = scenario.sceneryBudgetLimit - scenario.calculateUsedSceneryBudget();
            string text = I18N.GetString("Remaining scenery budget:\n{0}", TextUtility.formatMoney(budgetLeft));
            if (budgetLeft < 0f)
            {
                text = "<color=red>" + text + "</color>";
            }
            sceneryBudgetLimitText.text = "• <indent=0.7em>" + text + "</indent>";
        }

        // A theme-count limit of zero means no theme requirement. The call below fills in the
        // display text and also reports whether the requirement is met.
        if (scenario.sceneryThemeCountLimit != 0)
        {
            string themeCountText = null;
            if (!scenario.getThemeCountRequirementFulfilled(out themeCountText))
            {
                themeCountText = "<color=red>" + themeCountText + "</color>";
            }

            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + themeCountText + "</indent>";
        }

        // The remaining blocks all repeat one pattern: the scenario gives the requirement text and
        // whether it is met, and failed lines are coloured red before being appended.
        if (scenario.synchronizedRidesCount > 0)
        {
            string synchronizedRidesText = scenario.getSynchronizedRidesRequirementText();
            if (!scenario.getSynchronizedRidesCountFulfilled())
            {
                synchronizedRidesText = "<color=red>" + synchronizedRidesText + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + synchronizedRidesText + "</indent>";
        }

        if (scenario.isFlatRideBuildChallenge)
        {
            string flatRideBuildRequirementText = scenario.getFlatRideBuildChallengeRequirementText();
            if (!scenario.getFlatRideBuildChallengeFulfilled())
            {
                flatRideBuildRequirementText = "<color=red>" + flatRideBuildRequirementText + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + flatRideBuildRequirementText + "</indent>";
        }
        
        if (scenario.rideMinDropHeight>0){
            string text = scenario.getRideMinDropHeightRequirementText();
            if (!scenario.getRideMinDropHeightRequirementFulfilled())
            {
                text = "<color=red>" + text + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + text + "</indent>";
        }
        
        if (scenario.rideMinIntensity>0){
            string text = scenario.getRideIntensityRequirementText();
            if (!scenario.getRideIntensityRequirementFulfilled())
            {
                text = "<color=red>" + text + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + text + "</indent>";
        }
        
        if (scenario.rideMinSpeed > 0)
        {
            string text = scenario.getRideMinSpeedRequirementText();
            if(!scenario.getRideMinSpeedRequirementFulfilled())
            {
                text = "<color=red>" + text + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + text + "</indent>";
        }
        
        if(scenario.rideMinLength > 0){
            string text = scenario.getRideMinLengthRequirementText();
            if(!scenario.getRideMinLengthRequirementFulfilled()){
                text = "<color=red>" + text + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + text + "</indent>";
        }
        
        if(scenario.rideMinInversionsCount > 0){
            string text = scenario.getRideMinInversionsCountRequirementText();
            if(!scenario.getRideMinInversionsCountRequirementFulfilled()){
                text = "<color=red>" + text + "</color>";
            }
            
            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
                sceneryBudgetLimitText.text += "\n\n";
            sceneryBudgetLimitText.text += "• <indent=0.7em>" + text + "</indent>";
        }
    }
}
