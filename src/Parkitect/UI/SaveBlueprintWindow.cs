/*
 * Saves the objects handed to this window as a blueprint file named from the text field, in the
 * blueprints folder with a .png extension. Choosing an existing entry copies its name into the
 * field, and double-clicking also saves it. Saving asks for confirmation before replacing a file.
 * doSave serializes the objects, refreshes the blueprint cache, raises OnSaved and closes the
 * window. Write failures show an error window and leave this window open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SaveBlueprintWindow : BlueprintBaseWindow
	{
		public delegate void OnSavedHandler(BlueprintFile blueprintFile);
		public event OnSavedHandler OnSaved;

		[SerializeField]
		private TMP_InputField filenameInput;

		[SerializeField]
		private TextMeshProUGUI fileExtensionText;

		[SerializeField]
		private TMP_InputField manufacturerInput;

		[SerializeField]
		private Button saveButton;

		private const string fileExtension = ".png";

		
		[NonSerialized]
		public string defaultName;
		
		/// <summary>
		/// Must be set before saving, because it is what the serializer writes.
		/// </summary>
		[NonSerialized]
		public List<SerializedMonoBehaviour> serializedObjects;

		protected override void Start()
		{
			base.Start();
			
			fileExtensionText.text = fileExtension;
			blueprintPicker.OnSelectionChanged += onSelectedBlueprintEntry;

			// The caller's default name fills the field, and the last manufacturer name used is
			// restored from settings.
			if (defaultName != null)
			{
				filenameInput.text = defaultName;
			}

			if (Settings.Instance.blueprintManufacturerName != null)
			{
				manufacturerInput.text = Settings.Instance.blueprintManufacturerName;
			}

			blueprintPicker.OnDoubleClicked += delegate(BlueprintEntry blueprintEntry)
			{
				// The double-clicked name is copied into the field first, so saving targets that
				// existing file and asks before replacing it.
				onSelectedBlueprintEntry(blueprintEntry);
				onSave();
			};
		}

		private void onSelectedBlueprintEntry(BlueprintEntry blueprintEntry)
		{
			filenameInput.text = System.IO.Path.GetFileNameWithoutExtension(blueprintEntry.filePath);
		}

		public void onSave()
		{
			string filePath = getFilePath();
			if (filePath.Length <= 0)
				return;
			
			// Replacing a file runs doSave only after the user confirms. Otherwise it runs at
			// once.
			if (File.Exists(filePath))
			{
				ConfirmationWindow.launch(
					I18N.GetString("The file {0} already exists. Are you sure that you want to replace it?", new object[]
					{
						filePath
					}), delegate
					{
						doSave();
					});
			}
			else
			{
				doSave();
			}
		}

		public void onFileNameChanged()
		{
			// The save button is usable only while the name field has text.
			saveButton.interactable = !String.IsNullOrEmpty(filenameInput.text);
		}

		private void doSave()
		{
			// The manufacturer name is stored in settings before the write, so it is kept even if
			// the save fails.
			Settings.Instance.blueprintManufacturerName = manufacturerInput.text;
			
			string filePath = getFilePath();
			
			BlueprintSerializer blueprintSerializer = new BlueprintSerializer(serializedObjects, filenameInput.text,null);
			try
			{
				BlueprintFile blueprintFile = blueprintSerializer.save(filePath);
				// The cache is refreshed before OnSaved is raised, so listeners can see the new
				// file in the blueprint manager.
				BlueprintManager.Instance.updateCache();
				
				if (OnSaved != null)
				{
					OnSaved(blueprintFile);
				}

				windowFrame.close();
				NotificationBar.Instance.addNotification(
					new Notification(I18N.GetString("Blueprint saved"),I18N.GetString("Saved as {0}",new string[] {System.IO.Path.GetFileName(filePath)}), Notification.Type.SAVE),
					false);
			}
			catch (UnauthorizedAccessException)
			{
				string message = I18N.GetString("Your PC disallowed the game from writing to \"{0}\".",
				new object[]
				{
					filePath
				});

				ErrorWindow.launch(
					message,
					I18N.GetString("Whoops!"));
			}
			catch (IOException ex)
			{
				StacktraceErrorWindow.launch(GlobalStrings.IO_WRITING_FILE_FAILED,
					ex.ToString());
			}
		}


		private string getFilePath()
		{
			// The name is joined to the folder path as it is, so the folder path has to end with a
			// separator.
			return GameController.blueprintsPath + this.filenameInput.text + SaveBlueprintWindow.fileExtension;
		}
	}
}
