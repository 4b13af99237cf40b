/*
 * Info tab for a staff room that shows how many staff are inside and lists employees whose current
 * break behaviour targets this room, plus demolish and camera-focus actions. setObject stores the
 * room, subscribes to its staff-count event on the main thread and draws once. Each count change
 * rebuilds the whole list, and OnDestroy removes the subscription.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class StaffRoomInfoTab : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField] private TextMeshProUGUI statusText;
		
		[SerializeField] private UIListPanel employeeListPanel;

		private StaffRoom staffRoom;

		void Awake()
		{
			employeeListPanel.setEntryUIGO(UIAssetManager.Instance.employeeEntryGO);
			employeeListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
		}

		public override void setObject(UtilityBuilding utilityBuilding)
		{
			base.setObject(utilityBuilding);

			staffRoom = utilityBuilding as StaffRoom;
			staffRoom.OnStaffInsideCountChanged.mainThreadEvent += updatedEmployees;
			updatedEmployees();
		}

		protected override void OnDestroy()
		{
			staffRoom.OnStaffInsideCountChanged.mainThreadEvent -= updatedEmployees;
			base.OnDestroy();
		}

		public void demolish(RectTransform buttonRectTransform)
		{
			// Destruction runs only after the player confirms, and the destroyable check is made
			// at confirmation time, not when the bubble opens.
			ConfirmationBubble.launch(buttonRectTransform, delegate ()
			{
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
			statusText.text = I18N.GetString("People inside: {0}", TextUtility.formatNumber(staffRoom.staffInsideCount));
			
			employeeListPanel.clear();
			foreach (Employee employee in GameController.Instance.park.getEmployees())
			{
				// Membership comes from each employee's break behaviour rather than the room's
				// count, so the list and the status text are computed separately.
				if (employee.currentBehaviour is TakeBreakBehaviour breakBehaviour)
				{
					if (breakBehaviour.staffRoom == getObject())
					{
						employeeListPanel.addEntry(employee);
					}
				}
			}
		}
	}
}
