/*
 * Shows an attraction's status, its guest and queue counts and its entrance fee, and drives
 * entrance/exit placement, editing mode, demolition and blueprint saving. onShow refreshes the UI,
 * starts an entrance or exit builder for an unopened attraction, and subscribes to state,
 * condition, fee, entrance/exit and guest events. onHide destroys any builder, ends editing and
 * unsubscribes. updateStateUI ties the CLOSED state to onStartEditing/onStopEditing through
 * isEditing. After each placed entrance or exit, the next builder is chosen from what the
 * attraction can still take.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public class AttractionStateTab : ObjectInfoTab<Attraction>
    {
        /// <summary>
        /// Holds at most one entrance or exit builder; stopEntranceExitBuilder destroys the old one
        /// before a new one is made.
        /// </summary>
        private Builder builder;
        private bool isEditing = false;
        private int lockedOntoTrainNumber = -1;

        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private UIUnitInputField entranceFeeInput;
        [SerializeField] private AttractionStatusToggles attractionStatusToggles;
        [SerializeField] private Button buildEntranceButton;
        [SerializeField] private Button buildExitButton;
        [SerializeField] private Button demolishButton;
        [SerializeField] private TextMeshProUGUI statusText;
        [SerializeField] private Image statusBackground;
        [SerializeField] private Button saveBlueprintButton;
        [SerializeField] private Button editRideButton; 

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            //trackedrides handle their own editing
            if (!(attraction is TrackedRide))
            {
                saveBlueprintButton.gameObject.SetActive(false);
                editRideButton.gameObject.SetActive(false);
            }

            attractionStatusToggles.setAttraction(attraction);

            // When the park's free ride entrance fees setting is on, the fee can't be edited.
            entranceFeeInput.inputField.interactable = !GameController.Instance.park.settings.freeRideEntranceFees;
        }

        override protected void onShow()
        {
            base.onShow();
            
            // An unopened attraction starts placement right away, with the entrance first if it
            // still needs one.
            if (!getObject().isOpened())
            {
                if (getObject().requiresEntrance())
                    buildEntrance();
                else if (getObject().requiresExit())
                    buildExit();
            }
                
            
            updateStateUI();
            updateInfoUI();
            updateEntranceFeeUI();

            getObject().OnStateChanged.mainThreadEvent += onStateChanged;
            getObject().OnConditionChanged.mainThreadEvent += updateConditionUI;

            getObject().OnEntranceFeeChanged += updateEntranceFeeUI;
            getObject().OnEntranceAdded += onEntranceAdded;
            getObject().OnExitAdded += onExitAdded;

            getObject().OnGuestsOnRideChanged.mainThreadEvent += updateInfoUI;
            // Queue counts come from each station controller, and onHide walks the same
            // controllers to unsubscribe.
            foreach (StationController stationController in getObject().getStationControllers())
            {
                stationController.OnQueueingGuestsChanged.mainThreadEvent += updateInfoUI;
            }
        }

        override protected void onHide()
        {
            base.onHide();

            if (builder != null)
                Destroy(builder.gameObject);

            // Editing ends on hide whatever the state. isEditing is reset so that the next CLOSED
            // update starts editing again.
            getObject().onStopEditing();
            isEditing = false;

            getObject().OnStateChanged.mainThreadEvent -= onStateChanged;
            getObject().OnConditionChanged.mainThreadEvent -= updateConditionUI;

            getObject().OnEntranceFeeChanged -= updateEntranceFeeUI;
            getObject().OnEntranceAdded -= onEntranceAdded;
            getObject().OnExitAdded -= onExitAdded;

            getObject().OnGuestsOnRideChanged.mainThreadEvent -= updateInfoUI;
            foreach (StationController stationController in getObject().getStationControllers())
            {
                stationController.OnQueueingGuestsChanged.mainThreadEvent -= updateInfoUI;
            }
        }

        void onStateChanged(Attraction.State previousState)
        {
            updateStateUI();
        }

        void updateInfoUI()
        {
            infoText.text = I18N.GetString("{0} guests on ride, {1} in queue", getObject().getGuestsOnRideCount(),
                getObject().getQueueingGuestsCount());
        }

        void updateStateUI()
        {
            updateConditionUI();

            setEntranceExitBuilderButtonState();

            // isEditing makes onStartEditing and onStopEditing run once per CLOSED period even if
            // state events repeat.
            if (getObject().state == Attraction.State.CLOSED)
            {
                if( !isEditing )
                {
                    getObject().onStartEditing();
                    isEditing = true;
                }
            }
            else if (isEditing)
            {
                getObject().onStopEditing();
                isEditing = false;
            }
        }

        void updateConditionUI()
        {
            // TESTING is checked before isOperational, so a testing ride shows the attention
            // colour even if it is operational.
            if( getObject().state == Attraction.State.TESTING)
                statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention;
            else if (getObject().isOperational())
                statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
            else
                statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;

            statusText.text = getObject().getStateDescription();
        }

        void updateEntranceFeeUI()
        {
            entranceFeeInput.setValue(getObject().entranceFee);
        }

        public void onChangeEntranceFee(float entranceFee)
        {
            if( entranceFee == getObject().entranceFee )
                return;

            CommandController.Instance.addCommand(new AttractionChangeEntranceFeeCommand(this.getObject(), entranceFee));
        }

        void setEntranceExitBuilderButtonState()
        {
            // Entrances and exits can be placed only while the attraction is not opened.
            buildEntranceButton.interactable = !getObject().isOpened();
            buildExitButton.interactable = ! getObject().isOpened();
        }

        public void editRide()
        {
            if (getObject() is TrackedRide rollerCoaster)
            {
                rollerCoaster.tryStartEditingRide();
            }
        }

        public void follow()
        {
            getObject().followCamera();
        }

        public void demolish()
        {
            ConfirmationBubble.launch(demolishButton.GetComponent<RectTransform>(),
                delegate
                {
                // The destroy check runs when the player confirms, not when the bubble opens.
                if (getObject().canBeDestroyedByPlayer())
                {
                    CommandController.Instance.addCommand(new DestructCommand(getObject()));
                }
                else
                {
                    ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);	
                }
                });
        }

        void stopEntranceExitBuilder()
        {
            // Nulling after Destroy keeps builder != null meaning a live builder.
            if (builder != null)
            {
                Destroy(builder.gameObject);
                builder = null;
            }
        }

        public void buildEntrance()
        {
            stopEntranceExitBuilder();
            builder = getObject().getNewEntranceBuilderInstance();
        }

        public void buildExit()
        {
            stopEntranceExitBuilder();
            builder = getObject().getNewExitBuilderInstance();
        }

        void onEntranceAdded(Entrance entrance)
        {
            // After an entrance, an exit is offered first, then another entrance. If neither is
            // possible, the builder stops.
            if (getObject().canHaveAdditionalExit())
            {
                buildExit();
                return;
            }

            if (getObject().canHaveAdditionalEntrance())
            {
                buildEntrance();
                return;
            }

            stopEntranceExitBuilder();
        }

        void onExitAdded(Exit exit)
        {
            // Mirror of onEntranceAdded: after an exit, another entrance is offered first.
            if (getObject().canHaveAdditionalEntrance())
            {
                buildEntrance();
                return;
            }

            if (getObject().canHaveAdditionalExit())
            {
                buildExit();
                return;
            }

            stopEntranceExitBuilder();
        }

        public void saveBlueprint()
        {
            // setObject hides the blueprint button for attractions that are not TrackedRide.
            TrackedRide ride = this.getObject() as TrackedRide;

            var objects = new List<SerializedMonoBehaviour>();
            // Fills the list with the ride's objects, which are handed to the window to save.
            ride.retrieveObjectsBelongingToThis(objects);

            SaveBlueprintWindow window =
                UIWindowsController.Instance.spawnWindowFromPrefab<SaveBlueprintWindow>(
                    ScriptableSingleton<UIAssetManager>.Instance.saveBlueprintWindowGO);
            // The window lists blueprints filtered by the ride's reference name, and the ride's
            // customized name becomes the default name.
            window.loadFilteredBy(getObject().getReferenceName());

            window.serializedObjects = objects;
            window.defaultName = ride.getCustomizedName();
        }
    }
}
