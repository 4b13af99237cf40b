/*
 * Drives one row of the key binding list for a single input identifier; setKeyIdentifier must be
 * called first, because every other method reads keyIdentifier. Clicking the rebind button toggles
 * listening, and Update then stores the first pressed key in Settings, fires onKeySet and stops
 * listening. Conflicts come from outside through clearDuplicates and addDuplicate, which only mark
 * the entry dirty; the warning icon and tooltip are rebuilt on the next Update.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; 
using System;
using System.Text;
using TMPro;

namespace Parkitect.UI 
{
	public class KeyRebindEntry : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI keyName;
		[SerializeField] TextMeshProUGUI keyDescription;

		[SerializeField] Button rebindButton;
		[SerializeField] Button resetButton;
		[SerializeField] Button clearButton;
		[SerializeField] Image duplicateImage;
		[SerializeField] UITooltip duplicateTooltip;

		private System.Collections.Generic.List<KeyRebindEntry> duplicates = new System.Collections.Generic.List<KeyRebindEntry>();
		
		private bool isListening = false;
		private string keyIdentifier;
		/// <summary>
		/// Set whenever the duplicate list changes, so the tooltip text is built at most once per
		/// frame.
		/// </summary>
		private bool duplicatesDirty;

		public delegate void OnKeySetHandler(KeyCode key);

		public OnKeySetHandler onKeySet;
		
		public void setKeyIdentifier(string keyIdentifier)
		{
			this.keyIdentifier = keyIdentifier;
			var keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
			
			if (keyMapping.keyName != null) {
				keyName.text = I18N.GetString(keyMapping.keyName);
			}
			
			if (keyMapping.keyDescription != null)
			{
				keyDescription.text = I18N.GetString(keyMapping.keyDescription);
			}
			
			rebindButton.interactable = keyMapping.canRebind;

			var clearButtonGroup = clearButton.GetComponent<CanvasGroup>();
			// Entries that cannot be rebound hide and disable the clear button; other entries
			// leave it as it is.
			if (!keyMapping.canRebind)
			{
				clearButtonGroup.alpha = 0;
				clearButton.interactable = false;
			}
			
			updateKeyUI();
		}

		public void clearDuplicates()
		{
			// Clearing a list that is already empty does not trigger a tooltip rebuild.
			if (duplicates.Count > 0)
			{
				duplicatesDirty = true;
			}
			duplicates.Clear();
		}

		public void addDuplicate(KeyRebindEntry duplicate)
		{
			duplicates.Add(duplicate);
			duplicatesDirty = true;
		}

		public string getKeyIdentifier()
		{
			return keyIdentifier;
		}

		private void updateKeyUI()
		{
			var key = Settings.Instance.getKeyMapping(keyIdentifier);
			
			rebindButton.GetComponentInChildren<TextMeshProUGUI>().text = InputManager.getKeyCodeName(key);
			
			var resetButtonGroup = resetButton.GetComponent<CanvasGroup>();
			// The reset button is hidden and inactive only while the current key equals the
			// default.
			if (key == ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier).defaultKeyCode)
			{
				resetButtonGroup.alpha = 0;
				resetButtonGroup.interactable = false;
			}
			else
			{
				resetButtonGroup.alpha = 1;
				resetButtonGroup.interactable = true;
			}

		}

		private void updateDuplicatesUI()
		{
			duplicatesDirty = false;
			if (duplicates.Count == 0)
			{
				duplicateTooltip.enabled = false;
				duplicateImage.enabled = false;
				return;
			}

			StringBuilder sb = new StringBuilder();
			foreach (var duplicate in duplicates)
			{
				var keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(duplicate.keyIdentifier);
				// Each conflicting binding adds a line of the form "\n - group: key name".
				sb.Append(string.Format("\n - {0}: {1}",I18N.GetString(InputManager.getKeyGroupName(keyMapping.keyGroupIdentifier)), I18N.GetString(keyMapping.keyName)));
			}
			duplicateTooltip.text = I18N.GetParticularString("KeyRebind", "Multiple assignments: {0}",sb.ToString());
			duplicateTooltip.enabled = true;
			duplicateImage.enabled = true;
		}

		void Update()
		{
			if (duplicatesDirty)
			{
				updateDuplicatesUI();
			}

			// A click on the rebind button itself returns here, so the click that starts or
			// cancels listening is neither reported as reserved nor captured as a key.
			if (Input.GetMouseButtonDown(0) && RectTransformUtility.RectangleContainsScreenPoint(rebindButton.GetComponent<RectTransform>(), Input.mousePosition))
			{
				return;
			}

			if (!isListening)
				return;

			// Left and right mouse buttons are refused with a message, and listening continues.
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				ErrorMessageController.showErrorMessage(I18N.GetString("This key is reserved and can not be used for anything else."));
				return;
			}

			// Polls every KeyCode each frame; the first pressed key in enum order is taken.
			foreach(KeyCode key in Enum.GetValues(typeof(KeyCode))) 
			{
				if(Input.GetKeyDown(key))
				{
					Settings.Instance.setKeyMapping(keyIdentifier, key);
					onKeySet?.Invoke(key);
					updateKeyUI();
					isListening = false;
					return;
				}
			}
		}

		public void toggleIsListening()
		{
			isListening = !isListening;
			if (isListening)
			{
				rebindButton.GetComponentInChildren<TextMeshProUGUI>().text = I18N.GetString("Press key to rebind or click here to cancel...");
			}
			else
			{
				updateKeyUI();
			}
		}

		public void resetKey()
		{
			var key = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier).defaultKeyCode;
			Settings.Instance.setKeyMapping(keyIdentifier, key);
			onKeySet?.Invoke(key);
			updateKeyUI();
		}

		public void clearKey()
		{
			// Unlike resetKey, clearing the key does not fire onKeySet.
			Settings.Instance.setKeyMapping(keyIdentifier, KeyCode.None);
			updateKeyUI();
		}

		/// <summary>
		/// Matches the onKeySet signature; clears this binding when it holds the given key.
		/// </summary>
		public void resetKeyIfEquals(KeyCode key)
		{
			if(Settings.Instance.getKeyMapping(keyIdentifier) == key)
			{
				clearKey();
			}
		}
	}
}
