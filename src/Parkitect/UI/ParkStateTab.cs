/*
 * Edits the park's name, entrance fee and open state, and shows a status label plus the scenario
 * description. Start loads initial values; OnEnable and OnDisable pair subscriptions to park
 * events that push outside changes back into the controls. User edits never change the park
 * directly: each queues a command, and only when the value differs from the park's current one.
 * displayedState holds the state the toggles show, set immediately on a click and again when the
 * park reports a state change.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkStateTab : MonoBehaviour
    {
        [SerializeField]
	    private TMP_InputField nameInput;
	    [SerializeField]
	    private UIUnitInputField entranceFeeInput;
        [SerializeField]
		private Toggle openedToggle;
	    [SerializeField]
	    private Toggle closedToggle;
	    [SerializeField]
	    private Toggle closedSendGuestsHomeToggle;
	    [SerializeField]
	    private TextMeshProUGUI statusText;
	    [SerializeField]
	    private Image statusBackground;
	    [SerializeField]
	    private TMP_Text descriptionText;

	    /// <summary>
	    /// May run ahead of the park's real state until the queued command applies.
	    /// </summary>
	    private Park.State displayedState;

		private void Start()
		{
			this.entranceFeeInput.setValue(GameController.Instance.park.parkInfo.parkEntranceFee);
			// The fee is locked when the park settings forbid changes, except in the scenario
			// editor, which can always edit it.
			this.entranceFeeInput.inputField.interactable = !GameController.Instance.park.settings.cantChangeParkEntranceFee || GameController.Instance.isInScenarioEditor;
			this.displayedState = GameController.Instance.park.state;

		    this.updateNameInputUI();
		    this.updateStateUI();
			this.updateDescriptionUI();
		}

	    private void OnEnable()
	    {
		    // Every subscription here is removed in OnDisable.
		    GameController.Instance.park.OnStateChanged.mainThreadEvent += onStateChanged;
		    GameController.Instance.park.OnNameChanged += onParkNameChanged;
		    GameController.Instance.park.parkInfo.OnParkEntranceFeeChanged += this.onParkEntranceFeeChanged;
	    }

	    private void OnDisable()
	    {
		    GameController.Instance.park.OnStateChanged.mainThreadEvent -= onStateChanged;
		    GameController.Instance.park.OnNameChanged -= onParkNameChanged;
		    GameController.Instance.park.parkInfo.OnParkEntranceFeeChanged -= this.onParkEntranceFeeChanged;
	    }

		/// <summary>
		/// One-argument overload called from the input field; the two-argument overload below
		/// handles the park's own event. An equal fee issues no command.
		/// </summary>
		public void onParkEntranceFeeChanged(float parkEntranceFee)
		{
			if (GameController.Instance.park.parkInfo.parkEntranceFee != parkEntranceFee)
			{
				CommandController.Instance.addCommand<ParkChangeEntranceFeeCommand>(new ParkChangeEntranceFeeCommand(parkEntranceFee));
			}
		}

		/// <summary>
		/// Park event handler: copies the new fee into the input field.
		/// </summary>
		private void onParkEntranceFeeChanged(float oldFee, float newFee)
		{
			this.entranceFeeInput.setValue(newFee);
		}

		private void onStateChanged(Park.State previousState)
        {
		    this.displayedState = GameController.Instance.park.state;
            this.updateStateUI();
        }

        private void updateNameInputUI()
        {
            this.nameInput.text = GameController.Instance.park.parkName;
        }

		private void updateDescriptionUI()
		{
			Scenario scenario = GameController.Instance.park.scenario;

			// Goal descriptions follow a blank line only when the scenario description is
			// non-empty; with an empty description the text is just the goal descriptions.
			string description = I18N.GetString(scenario.description);
			if (GameController.Instance.park.settings.goalsEnabled && scenario.goals.getGoals().Count > 0)
			{
				if (!string.IsNullOrEmpty(description)) description += "\n\n";
				description += scenario.goals.getGoalDescriptions();
			}
			this.descriptionText.text = description;
		}

        private void updateStateUI()
        {
            // Each state turns on its own toggle and picks a label and a good, attention or bad
            // colour.
            switch (this.displayedState)
            {
                case Park.State.OPENED:
                    this.openedToggle.isOn = true;
                    this.statusText.text = I18N.GetString("Opened");
                    this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
                    break;
                case Park.State.CLOSED:
                    this.closedToggle.isOn = true;
                    this.statusText.text = I18N.GetString("Closed for new guests");
                    this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention;
                    break;
                case Park.State.CLOSED_SEND_GUESTS_HOME:
                    this.closedSendGuestsHomeToggle.isOn = true;
                    this.statusText.text = I18N.GetString("Closed and send guests home");
                    this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                    break;
            }
        }

        private void onParkNameChanged(string oldName, string newName)
        {
            this.updateNameInputUI();
        }

        public void onNameChanged(string value)
        {
            if (GameController.Instance.park.parkName == value)
                return;

            CommandController.Instance.addCommand<ParkChangeNameCommand>(new ParkChangeNameCommand(value));
        }

        public void onChangeOpened(bool opened)
        {
		    // In the scenario editor the change is refused before any state is set.
		    if (!this.checkCanChangeState())
				return;

            if (opened)
            {
                this.changeState(Park.State.OPENED);
            }
        }

        public void onChangeClosed(bool closed)
        {
			if (!this.checkCanChangeState())
				return;

			if (closed)
            {
                this.changeState(Park.State.CLOSED);
            }
        }

        /// <summary>
        /// Unlike the two handlers above, this one skips checkCanChangeState, so closing and
        /// sending guests home also works in the scenario editor.
        /// </summary>
        public void onChangeClosedSendGuestsHome(bool closedSendGuestsHome)
        {
			// A false value is ignored, so only the toggle being switched on changes state.
			if (closedSendGuestsHome)
            {
                this.changeState(Park.State.CLOSED_SEND_GUESTS_HOME);
            }
        }

		
        private void changeState(Park.State newState)
        {
            // The display updates before the check, so the controls react even when no command is
            // needed.
            this.displayedState = newState;
            this.updateStateUI();

            if (GameController.Instance.park.state == newState)
                return;

            CommandController.Instance.addCommand<ParkChangeStateCommand>(new ParkChangeStateCommand(newState));
        }

        private bool checkCanChangeState()
        {
			if (GameController.Instance.isInScenarioEditor) {
				ErrorMessageController.showErrorMessage(I18N.GetString("You can't open the park in the scenario editor. Save your scenario and start a new park from it."));
				// Turns the send-home toggle back on so the controls do not show the refused
				// choice.
				this.closedSendGuestsHomeToggle.isOn = true;
				return false;
			}
			return true;
		}

	}
}
