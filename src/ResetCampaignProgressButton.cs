/*
 * Asks for confirmation before wiping campaign progress, and mentions the DLC campaign when DLC1
 * is installed. On confirm it resets progress, deletes the Steam progress file when Steam is
 * initialized, then reloads the campaign map.
 */
using Parkitect.UI;
using UnityEngine;

public class ResetCampaignProgressButton : MonoBehaviour
{
	public void onClick()
	{
		string message = ((!ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(DLC_ID.DLC1)) ? I18N.GetString("This will reset all campaign progress.") : I18N.GetString("This will reset all campaign progress (including DLC campaign)."));
		message = message + "\n" + I18N.GetString("Savegames and achievements will not be deleted.");
		message = message + "\n" + I18N.GetString("This process is not reversable.");
		message = message + "\n" + I18N.GetString("Do you want to continue?");
		ConfirmationWindow.launch(message, I18N.GetString("Reset campaign progress"), onResetCampaignConfirmed);
	}

	private void onResetCampaignConfirmed()
	{
		Debug.Log("Resetting campaign progress...");
		CampaignProgress.Instance.reset();
		// The Steam copy is deleted only when the Steam API is initialized.
		if (SteamManager.Initialized)
		{
			SteamSynchronizer.deleteCampaignProgressFile();
		}
		Debug.Log("Campaign progress resetted");
		CampaignMapController.Instance.reloadMap(false);
	}
}
