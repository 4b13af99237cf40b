/*
 * Serializable description of a DLC: names, campaign scenarios, store links, artwork, and install
 * flags that can be set only inside the assembly. isOwnedAndEnabledInCurrentPark decides whether a
 * DLC's content is usable.
 */
using Parkitect.UI;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
internal class DLC
{
    public string dlcName;
    public DLC_ID dlcID;
    public string dlcNameInternal;
    public string campaignMapName;
    [ScenarioGUIDProperty] public string firstScenarioGUID;
    public List<string> campaignScenarioGUIDs = new List<string>();
    public DLCDescriptionPanel descriptionPanel;
    public Sprite banner;
    public Sprite bannerSmall;
    public Sprite objectIcon;

    public uint steamAppID;
    public string gogProductURL;
    public string humbleProductURL;
    public string epicProductURL;

    public bool isInstalled { get; internal set; }
    public bool isCorrectVersionInstalled { get; internal set; }

    /// <summary>
    /// Checks run in order. NONE always passes. In multiplayer, the park settings can veto a DLC.
    /// Build-challenge scenarios allow everything. Otherwise local installation decides. A DLC
    /// enabled in multiplayer settings therefore still needs to be installed.
    /// </summary>
    public static bool isOwnedAndEnabledInCurrentPark( DLC_ID dlcID )
    {
        if (dlcID  == DLC_ID.NONE)
        {
            return true;
        }

        if (CommandController.Instance != null && CommandController.Instance.isInMultiplayerMode())
        {
            // Without park settings, the multiplayer veto is skipped.
            if (GameController.Instance?.park?.settings != null)
            {
                if (!GameController.Instance.park.settings.isDLCOwnedAndEnabled(dlcID))
                {
                    return false;
                }
            }
        }

        // scenarios can't have DLC requirements for their objects
        if (GameController.Instance?.park != null && GameController.Instance.park.scenario is BuildChallengeScenario)
        {
            return true;
        }

        return AssetManager.Instance.isDLCInstalled(dlcID);
    }
}
