/*
 * Binds the control options panel to the shared Settings instance and builds the key rebinding
 * list. Each time the panel is enabled it resets the three speed sliders, destroys and recreates
 * every rebinding row from the InputManager's groups and mappings, subscribes to each row's
 * key-set event and marks rows whose keys clash; disabling it removes those subscriptions. Start
 * fills the toggles once, and the public handlers write each toggle or slider change straight back
 * to Settings.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ControlSettingsTab : MonoBehaviour
	{
		[SerializeField]
		private Toggle edgeScrollingToggle;
		[SerializeField]
		private Toggle lockCursorToggle;
		[SerializeField]
		private Toggle cameraSnapRotationToggle;
		[SerializeField]
		private Toggle cameraFreeRotationToggle;
		[SerializeField]
		private Toggle cameraSnapDefaultToggle;
		[SerializeField]
		private Toggle cameraSnapIsoToggle;
		[SerializeField]
		private Toggle cameraInvertVerticalAxisToggle;
		[SerializeField]
		private Slider panSpeedSlider;
		[SerializeField]
		private TextMeshProUGUI panSpeedSliderValueLabel;
		[SerializeField]
		private Slider zoomSpeedSlider;
		[SerializeField]
		private TextMeshProUGUI zoomSpeedSliderValueLabel;
		[SerializeField]
		private Slider cameraRotationSpeedSlider;
		[SerializeField]
		private TextMeshProUGUI cameraRotationSpeedSliderValueLabel;
		[SerializeField]
		private Toggle cameraAccelerationToggle;
		[SerializeField]
		private RectTransform keyRebindingContent;

		/// <summary>
		/// Rows created by addKeyRebindEntry, in display order; OnEnable clears and refills it, and
		/// updateDuplicates compares every pair in it.
		/// </summary>
		private List<KeyRebindEntry> keyRebindEntries = new List<KeyRebindEntry>();

		private void OnEnable()
		{
			// Sliders work in tenths of the stored speed: a pan speed of 1.5 shows as 15, and the
			// slider handlers below divide by 10 to get it back.
			panSpeedSlider.value = Settings.Instance.cameraPanSpeed * 10f;
			zoomSpeedSlider.value = Settings.Instance.cameraZoomSpeed * 10f;
			cameraRotationSpeedSlider.value = Settings.Instance.cameraRotationSpeed * 10f;
			bool headerAdded;
			bool isFirstHeader;
			// Old rows and headers are removed first so that re-enabling the panel does not stack
			// a second copy; Unity's Destroy is deferred to the end of the frame, so walking the
			// transform while destroying stays valid.
			foreach (Transform child in keyRebindingContent)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
			keyRebindEntries.Clear();
			headerAdded = false;
			isFirstHeader = true;
			// Rows follow the order of getKeyGroups, and a group's header is created only when its
			// first matching mapping is found, so a group with no mappings gets no header.
			foreach (KeyGroup keyGroup in ScriptableSingleton<InputManager>.Instance.getKeyGroups())
			{
				headerAdded = false;
				foreach (KeyMapping registeredKeyMapping in ScriptableSingleton<InputManager>.Instance.getRegisteredKeyMappings())
				{
					if (registeredKeyMapping.keyGroupIdentifier != keyGroup.keyGroupIdentifier)
					{
						continue;
					}
					if (!headerAdded)
					{
						GameObject headerGO = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.keyRebindGroupHeaderEntryGO);
						TextMeshProUGUI headerLabel = headerGO.GetComponent<TextMeshProUGUI>();
						headerLabel.text = I18N.GetString(keyGroup.keyGroupName);
						// Only the topmost header has its margin set to zero.
						if (isFirstHeader)
						{
							headerLabel.margin = Vector3.zero;
						}
						headerGO.transform.SetParent(keyRebindingContent, worldPositionStays: false);
						headerAdded = true;
						isFirstHeader = false;
					}
					addKeyRebindEntry(registeredKeyMapping);
				}
			}
			headerAdded = false;
			// Mappings with a null or empty group identifier go under one "Other" header after all
			// groups; a mapping whose identifier is non-empty but matches no group gets no row at
			// all.
			foreach (KeyMapping registeredKeyMapping in ScriptableSingleton<InputManager>.Instance.getRegisteredKeyMappings())
			{
				if (!string.IsNullOrEmpty(registeredKeyMapping.keyGroupIdentifier))
				{
					continue;
				}
				if (!headerAdded)
				{
					GameObject headerGO = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.keyRebindGroupHeaderEntryGO);
					headerGO.GetComponent<TextMeshProUGUI>().text = I18N.GetString("Other");
					headerGO.transform.SetParent(keyRebindingContent, worldPositionStays: false);
					headerAdded = true;
				}
				addKeyRebindEntry(registeredKeyMapping);
			}
			updateDuplicates();
		}

		/// <summary>
		/// Undoes the subscriptions made in addKeyRebindEntry; the next OnEnable destroys these
		/// rows and subscribes new ones.
		/// </summary>
		private void OnDisable()
		{
			foreach (KeyRebindEntry keyRebindEntry in keyRebindEntries)
			{
				keyRebindEntry.onKeySet -= OnKeySet;
			}
		}

		/// <summary>
		/// Runs once, after the first OnEnable, so later re-enables do not refresh these toggles.
		/// Only the toggle matching the current setting is switched on; a snap angle of exactly 45
		/// selects the iso toggle, and any other angle selects the default one.
		/// </summary>
		private void Start()
		{
			edgeScrollingToggle.isOn = Settings.Instance.controlsEdgeScrolling;
			lockCursorToggle.isOn = Settings.Instance.controlsLockCursor;
			switch (Settings.Instance.cameraRotationMode)
			{
			case Settings.CameraRotationMode.SNAP:
				cameraSnapRotationToggle.isOn = true;
				break;
			case Settings.CameraRotationMode.FREE:
				cameraFreeRotationToggle.isOn = true;
				break;
			}
			if (Settings.Instance.cameraRotationSnapAngle == 45f)
			{
				cameraSnapIsoToggle.isOn = true;
			}
			else
			{
				cameraSnapDefaultToggle.isOn = true;
			}
			cameraInvertVerticalAxisToggle.isOn = Settings.Instance.cameraVerticalAxisDirection < 0;
			cameraAccelerationToggle.isOn = Settings.Instance.cameraAcceleration;
		}

		private void addKeyRebindEntry(KeyMapping keyMapping)
		{
			KeyRebindEntry keyRebindEntry = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.keyRebindEntryGO);
			keyRebindEntry.setKeyIdentifier(keyMapping.keyIdentifier);
			keyRebindEntry.transform.SetParent(keyRebindingContent, worldPositionStays: false);
			keyRebindEntry.onKeySet += OnKeySet;
			keyRebindEntries.Add(keyRebindEntry);
		}

		private void OnKeySet(KeyCode key)
		{
			updateDuplicates();
		}

		/// <summary>
		/// Clears all duplicate marks, then compares each pair once (j starts after i) and marks
		/// both rows when they map to the same key; unbound keys (KeyCode.None) never count. With
		/// three rows on the same key, each row gets the other two as duplicates.
		/// </summary>
		private void updateDuplicates()
		{
			foreach (KeyRebindEntry keyRebindEntry in keyRebindEntries)
			{
				keyRebindEntry.clearDuplicates();
			}
			for (int i = 0; i < keyRebindEntries.Count; i++)
			{
				KeyRebindEntry entry = keyRebindEntries[i];
				for (int j = i + 1; j < keyRebindEntries.Count; j++)
				{
					KeyRebindEntry otherEntry = keyRebindEntries[j];
					KeyCode mappedKeyCode = InputManager.getMappedKeyCode(entry.getKeyIdentifier());
					KeyCode otherMappedKeyCode = InputManager.getMappedKeyCode(otherEntry.getKeyIdentifier());
					if (mappedKeyCode != KeyCode.None && otherMappedKeyCode != KeyCode.None && mappedKeyCode == otherMappedKeyCode)
					{
						entry.addDuplicate(otherEntry);
						otherEntry.addDuplicate(entry);
					}
				}
			}
		}

		public void onCameraInvertVerticalAxisChanged(bool value)
		{
			Settings.Instance.cameraVerticalAxisDirection = (value ? (-1) : 1);
		}

		public void onEdgeScrollingChanged(bool value)
		{
			Settings.Instance.controlsEdgeScrolling = value;
		}

		public void onCursorLockChanged(bool value)
		{
			Settings.Instance.changeLockCursor(value);
		}

		/// <summary>
		/// Acts only when the toggle turns on, so turning it off leaves whatever mode the other
		/// rotation handler stored.
		/// </summary>
		public void onCameraSnapRotationChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.cameraRotationMode = Settings.CameraRotationMode.SNAP;
			}
		}

		public void onCameraFreeRotationChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.cameraRotationMode = Settings.CameraRotationMode.FREE;
			}
		}

		/// <summary>
		/// Follows the same on-only rule; Start tells this angle and the one below apart only by
		/// testing for 45.
		/// </summary>
		public void onCameraSnapAngleDefaultChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.changeCameraRotationSnapAngle(26.57f);
			}
		}

		public void onCameraSnapAngleIsoChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.changeCameraRotationSnapAngle(45f);
			}
		}

		public void onCameraAccelerationChanged(bool value)
		{
			Settings.Instance.cameraAcceleration = value;
		}

		/// <summary>
		/// Undoes the tenths scale from OnEnable and rounds to one decimal, so a slider value of 23
		/// is stored and shown as 2.3.
		/// </summary>
		public void onPanSpeedValueChanged(float value)
		{
			value = (float)Math.Round(value / 10f, 1);
			Settings.Instance.cameraPanSpeed = value;
			panSpeedSliderValueLabel.text = value.ToString();
		}

		public void onZoomSpeedValueChanged(float value)
		{
			value = (float)Math.Round(value / 10f, 1);
			Settings.Instance.cameraZoomSpeed = value;
			zoomSpeedSliderValueLabel.text = value.ToString();
		}

		public void onRotationSpeedValueChanged(float value)
		{
			value = (float)Math.Round(value / 10f, 1);
			Settings.Instance.cameraRotationSpeed = value;
			cameraRotationSpeedSliderValueLabel.text = value.ToString();
		}
	}
}
