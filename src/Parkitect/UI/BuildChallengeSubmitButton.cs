/*
 * Submits a build challenge: it checks that the scenario allows submission, collects the
 * blueprinted objects and opens a save-blueprint window for them. When the blueprint is saved, it
 * opens a share window for the file, tagged with the challenge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class BuildChallengeSubmitButton : MonoBehaviour
	{
		public void onSubmit()
		{
			BuildChallengeScenario buildChallengeScenario = GameController.Instance.park.scenario as BuildChallengeScenario;
			string text;
			// If submission is not allowed, the reason text is shown and nothing is saved.
			if (!buildChallengeScenario.canSubmit(out text))
			{
				ErrorMessageController.showErrorMessage(text);
				return;
			}
			Attraction attraction = null;
			// The first Attraction in the collected list supplies the default blueprint name; with
			// none, the window's own default stays.
			List<SerializedMonoBehaviour> serializedObjects = BlueprintCreationUtility.collectBlueprintedObjects(GameController.Instance.getSerializedObjects(), true);
			foreach (SerializedMonoBehaviour serializedMonoBehaviour in serializedObjects)
			{
				if (serializedMonoBehaviour is Attraction)
				{
					attraction = (serializedMonoBehaviour as Attraction);
					break;
				}
			}
			SaveBlueprintWindow saveBlueprintWindow = UIWindowsController.Instance.spawnWindowFromPrefab<SaveBlueprintWindow>(ScriptableSingleton<UIAssetManager>.Instance.saveBlueprintWindowGO, null);
			saveBlueprintWindow.serializedObjects = serializedObjects;
			saveBlueprintWindow.OnSaved += new SaveBlueprintWindow.OnSavedHandler(this.onFileSaved);
			if (attraction != null)
			{
				saveBlueprintWindow.defaultName = attraction.getCustomizedName();
			}
		}

		/// <summary>
		/// Runs after the save window reports a saved file. It tags the shared item with a fixed
		/// tag plus the challenge name.
		/// </summary>
		private void onFileSaved(BlueprintFile blueprintFile)
		{
			BuildChallengeScenario buildChallengeScenario = GameController.Instance.park.scenario as BuildChallengeScenario;
			ShareItemWindow shareItemWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ShareItemWindow>(ScriptableSingleton<UIAssetManager>.Instance.shareItemWindowGO, null);
			ContentProviderItem contentProviderItem = new ContentProviderItem(blueprintFile);
			contentProviderItem.tags = new string[]
			{
				"Build Challenge",
				buildChallengeScenario.buildChallengeName
			};
			shareItemWindow.setItem(contentProviderItem);
		}
	}
}
