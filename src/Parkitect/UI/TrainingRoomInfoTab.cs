/*
 * Info tab for a training room that lists employees currently training there, with demolish and
 * camera-focus actions. setObject stores the room, subscribes to the global training-state event
 * and builds the list once. Each later event refreshes the count text and adds or removes only the
 * employee concerned instead of rebuilding the list. OnDestroy removes the subscription.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class TrainingRoomInfoTab : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField] private TextMeshProUGUI infoText;
		
		[SerializeField] private TextMeshProUGUI statusText;
		[SerializeField] private UIListPanel     employeeListPanel;

		private TrainingRoom trainingRoom;

		void Awake()
		{
			employeeListPanel.setEntryUIGO(UIAssetManager.Instance.employeeEntryGO);
			employeeListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
		}

		public override void setObject(UtilityBuilding utilityBuilding)
		{
			base.setObject(utilityBuilding);

			trainingRoom = utilityBuilding as TrainingRoom;
			// The event is raised park-wide, so every handler call rechecks whether the employee
			// trains in this room.
			EventManager.Instance.OnEmployeeTrainingStateChanged += onEmployeeTrainingStateChanged;

			updatedEmployees();
		}

		protected override void OnDestroy()
		{
			EventManager.Instance.OnEmployeeTrainingStateChanged -= onEmployeeTrainingStateChanged;

			base.OnDestroy();
		}

		public void demolish(RectTransform buttonRectTransform)
		{
			ConfirmationBubble.launch(buttonRectTransform, delegate ()
			{
				// The check runs at confirmation time, and a building that can't be destroyed
				// shows an error instead of queuing the command.
				if (getObject().canBeDestroyedByPlayer())
				{
					CommandController.Instance.addCommand(new DestructCommand(getObject() as BuildableObject));
				}
				else
				{
					ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
				}
			});
		}

		public void focusCamera()
		{
			GameController.Instance.cameraController.panTo(getObject().transform.position);
		}

		void updatedEmployees()
		{
			updateStatusTextUI();

			employeeListPanel.clear();
			foreach (Employee employee in GameController.Instance.park.getEmployees())
			{
				// An employee is listed while training in one of this room's slots, as the room counts
				// them.
				if (trainingRoom.isTrainingIn(employee))
				{
					employeeListPanel.addEntry(employee);
				}
			}
		}

		void updateStatusTextUI()
		{
			statusText.text = I18N.GetString("People inside: {0}", TextUtility.formatNumber(trainingRoom.getTrainingStaffCount()));
		}

		void onEmployeeTrainingStateChanged(Employee employee)
		{
			updateStatusTextUI();

			// An event for an employee training in another room takes the remove branch as well.
			if (trainingRoom.isTrainingIn(employee))
			{
				employeeListPanel.addEntry(employee);
			}
			else
			{
				employeeListPanel.removeEntry(employee);
			}
		}
		
		
	}
}
