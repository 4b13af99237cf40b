/*
 * Zone details tab with a colour picker, an area readout, camera focus and removal. Colour changes
 * and removal are queued as commands that identify the zone by its index in the park's zone list,
 * looked up when each action fires.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ZoneInfoTab : ObjectInfoTab<Zone>
	{
		[SerializeField] private ColorPickerButton colorPickerButton;
		[SerializeField] private TextMeshProUGUI   zoneInfoText;

		public override void setObject(Zone zone)
		{
			base.setObject(zone);

			colorPickerButton.setPalette(new Color[] {zone.Color});
			colorPickerButton.OnColorChanged += delegate (int index)
			{
				int zoneIndex = GameController.Instance.park.getZones().IndexOf(getObject());
				CommandController.Instance.addCommand(new ZoneChangeColorCommand(zoneIndex, colorPickerButton[0]));
			};

			// Stopping earlier coroutines keeps a single refresh loop when setObject runs again;
			// the loop redraws the area every five seconds of unscaled time, independent of the
			// game's time scale.
			StopAllCoroutines();
			StartCoroutine(updateZoneInfoUI());
		}

		IEnumerator updateZoneInfoUI()
		{
			while (true)
			{
				int landPatchesCount = getObject().getLandPatchesCount();
				string text = I18N.GetString("Area: {0}", TextUtility.formatArea(landPatchesCount));
				zoneInfoText.text = text;
				yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(5f));
			}
		}

		public void focusCamera()
		{
			GameController.Instance.cameraController.panTo(getObject().getCenterPoint());
		}

		public void remove(RectTransform buttonRectTransform)
		{
			ConfirmationBubble.launch(buttonRectTransform, delegate ()
			{
				int zoneIndex = GameController.Instance.park.getZones().IndexOf(getObject());
				CommandController.Instance.addCommand(new ZoneRemoveCommand(zoneIndex));
			});
		}
	}
}
