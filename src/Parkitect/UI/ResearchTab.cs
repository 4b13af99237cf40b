/*
 * Research tab that lists one entry per research team and offers a hire button, or shows a notice
 * when research is disabled for the park. Team entries are rebuilt from the research controller
 * whenever its team list changes, but that event is only subscribed while research is enabled.
 * Converting the park to a sandbox can turn research on while the tab is open, which
 * onParkConvertedToSandbox handles. Hiring is free for the first team; every further team costs
 * 5000 and asks for confirmation first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ResearchTab : MonoBehaviour
    {
        
        [SerializeField]
        private RectTransform mainTabContent;
        
        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private ResearchTeamEntry researchTeamEntryGO;
        
        [SerializeField]
        private Button hireButton;
        
        [SerializeField]
        TMPro.TextMeshProUGUI disabledText;

        
        
        private ResearchController researchController;
        /// <summary>
        /// Research setting captured in Awake, used to tell whether a sandbox conversion has just
        /// turned research on.
        /// </summary>
        bool hadResearchEnabled;

        private void Awake()
        {
            researchController = GameController.Instance.park.scenario.research;
            hadResearchEnabled = GameController.Instance.park.settings.researchEnabled;
            refreshState();
        }

        private void refreshState()
        {
            disabledText.gameObject.SetActive(!GameController.Instance.park.settings.researchEnabled);
            mainTabContent.gameObject.SetActive(GameController.Instance.park.settings.researchEnabled);
        }

        private void onParkConvertedToSandbox()
        {
            // If research was already enabled at Awake, OnEnable has already subscribed, so
            // returning here avoids adding the handler twice.
            if(hadResearchEnabled) return;
            refreshState();
            refreshTeams();
            // OnDisable removes this handler, because research counts as enabled from now on.
            researchController.onTeamsChanged += refreshTeams;
        }

        private void OnEnable()
        {
            GameController.Instance.park.OnConvertedToSandbox += onParkConvertedToSandbox;
            refreshState();
            // Without research there is no team list to show or subscribe to.
            if (!GameController.Instance.park.settings.researchEnabled) return;
            refreshTeams();
            researchController.onTeamsChanged += refreshTeams;
        }

        private void OnDisable()
        {
            GameController.Instance.park.OnConvertedToSandbox -= onParkConvertedToSandbox;
            // Mirrors the check in OnEnable, so only a handler that was added gets removed.
            if (!GameController.Instance.park.settings.researchEnabled) return;
            researchController.onTeamsChanged -= refreshTeams;
        }

        public void clickAddTeam()
        {
            // Only paid hires ask for confirmation; the first team is added directly.
            if (researchController.teamCount > 0)
            {
                ConfirmationBubble.launch(hireButton.transform as RectTransform, () => { addTeam();});
            }
            else
            {
                addTeam();
            }
           
        }

        private void addTeam()
        {
            // Matches the label: only teams beyond the first cost 5000, so money is checked only
            // then.
            if (researchController.teamCount > 0 && !GameController.Instance.park.parkInfo.mayDoPurchase(5000f))
            {
                ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
                return;
            }
            // The team is added by a queued command. The list refreshes through onTeamsChanged
            // rather than here.
            CommandController.Instance.addCommand(new ResearchAddTeamCommand());
        }

        private void refreshTeams()
        {
            // Destroy takes effect at the end of the frame, so old and new entries briefly exist
            // together under content.
            foreach (ResearchTeamEntry entry in content.GetComponentsInChildren<ResearchTeamEntry>())
            {
                Destroy(entry.gameObject);
            }

            foreach (ResearchTeam researchTeam in researchController.getTeams())
            {
                ResearchTeamEntry entry = Instantiate(researchTeamEntryGO);
                entry.setObject(researchTeam);
                entry.transform.SetParent(content, false);
            }

            TMPro.TextMeshProUGUI textMeshProUgui = hireButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            string hireString = I18N.GetString("Hire new research team");
            if (researchController.teamCount > 0)
            {
                // For example, with one team already hired the label reads the hire text, then " -
                // ", then the formatted 5000.
                hireString += " - " + TextUtility.formatMoney(5000f);
            }
            textMeshProUgui.text = hireString;
            if (researchController.canAddNewTeam)
            {
                hireButton.interactable = true;
            }
            else
            {
                hireButton.interactable = false;
                // Once no more teams can be added, the button is also hidden.
                hireButton.gameObject.SetActive(false);
            }
        }
    }
}
