using System.Collections.Generic;

/// <summary>
/// Serialized settings of the park (NOT the game). Should contain things like if money is enabled, etc.
/// In general: only objects should live here that need to be persisted across loading the game.
/// If you need access to globals for your script (like GameController.Instance for example), consider creating another class or find a better place
/// for your script instance (for example as a property of Park).
/// </summary>
[CommandData]
public class ParkSettings : SerializedRawObject
{
    [Serialized]
    public bool moneyEnabled = true;
    [Serialized]
    public bool researchEnabled = true;
    [Serialized]
    public bool loansEnabled = true;
    [Serialized]
    public bool goalsEnabled = true;
    [Serialized]
    public bool resourcesEnabled = true;
    
    /// <summary>
    /// Determines the maximum of guests we want to have spawned into the park.
    /// This value is being multiplied by the max capacity of the park.
    /// </summary>
    [Serialized]
    public float maxGuestMultiplicator = 0.5f;
    
    [Serialized]
    public bool isSandboxMode = false;
    [Serialized]
    public float moneyRangeMin = 0.0f;
    [Serialized]
    public float moneyRangeMax = 1;
    [Serialized]
    public float intensityMean = 0.5f;
    [Serialized]
    public float happinessMultiplicator = 0.5f;
    [Serialized]
    public float hungerMultiplicator = 0.5f;
    [Serialized]
    public float thirstMultiplicator = 0.5f;
    [Serialized]
    public float tirednessMultiplicator = 0.5f;
    [Serialized]
    public float nauseaMultiplicator = 0.5f;
    
    [Serialized]
    public float trackedRideRollingResistanceMultiplicator = 1.0f;
    [Serialized]
    public float trackedRideAirResistanceMultiplicator = 1.0f;
    
    [Serialized]
    public bool disallowTerraforming = false;
    [Serialized]
    public bool disallowUndergroundBuilding = false;
    [Serialized]
    public bool cantChangeParkEntranceFee = false;
    [Serialized]
    public bool freeRideEntranceFees = false;
    [Serialized]
    public bool freeShopProducts = false;
    [Serialized]
    public float terraformingCostMultiplicator = 1.0f;
    [Serialized]
    public int globalHeightRestriction = 100;
    
    [Serialized]
    public List<DLC_ID> enabledDLC = new List<DLC_ID>();

    [Serialized]
    public List<string /*Mod Identifier*/> enabledMods = new List<string>();

    [Serialized]
    public List<BannedPlayer> bannedPlayers = new List<BannedPlayer>();
    
    /// <summary>
    /// Copies all serialized settings from another park settings.
    /// </summary>
    /// <param name="parkSettings">park settings that shall be copied</param>
    public void copyFrom(ParkSettings parkSettings)
    {
        // Every serialized field is copied by hand, so a new [Serialized] field must also be added
        // here or it will not carry over.
        this.isSandboxMode = parkSettings.isSandboxMode;

        this.moneyEnabled = parkSettings.moneyEnabled;
        this.researchEnabled = parkSettings.researchEnabled;
        this.loansEnabled = parkSettings.loansEnabled;
        this.goalsEnabled = parkSettings.goalsEnabled;
        this.resourcesEnabled = parkSettings.resourcesEnabled;

        this.maxGuestMultiplicator = parkSettings.maxGuestMultiplicator;
        
        this.moneyRangeMin = parkSettings.moneyRangeMin;
        this.moneyRangeMax = parkSettings.moneyRangeMax;
        this.intensityMean = parkSettings.intensityMean;
        this.happinessMultiplicator = parkSettings.happinessMultiplicator;
        this.hungerMultiplicator = parkSettings.hungerMultiplicator;
        this.thirstMultiplicator = parkSettings.thirstMultiplicator;
        this.tirednessMultiplicator = parkSettings.tirednessMultiplicator;
        this.nauseaMultiplicator = parkSettings.nauseaMultiplicator;
        this.trackedRideRollingResistanceMultiplicator = parkSettings.trackedRideRollingResistanceMultiplicator;
        this.trackedRideAirResistanceMultiplicator = parkSettings.trackedRideAirResistanceMultiplicator;
        this.terraformingCostMultiplicator = parkSettings.terraformingCostMultiplicator;
        this.disallowTerraforming = parkSettings.disallowTerraforming;
        this.disallowUndergroundBuilding = parkSettings.disallowUndergroundBuilding;
        this.cantChangeParkEntranceFee = parkSettings.cantChangeParkEntranceFee;
        this.freeRideEntranceFees = parkSettings.freeRideEntranceFees;
        this.freeShopProducts = parkSettings.freeShopProducts;
        this.globalHeightRestriction = parkSettings.globalHeightRestriction;

        // The lists are copied into new instances so later edits to either settings object do not
        // leak into the other.
        this.enabledDLC = new List<DLC_ID>(parkSettings.enabledDLC);
        this.enabledMods = new List<string>(parkSettings.enabledMods);

        // Banned players are appended to the existing list, not replacing it, so entries already
        // present in this object are kept alongside the copied ones.
        foreach (BannedPlayer bannedPlayer in parkSettings.bannedPlayers)
        {
            // Each entry is rebuilt from its name and hash so the two settings objects never share
            // a BannedPlayer instance.
            this.bannedPlayers.Add(new BannedPlayer(bannedPlayer.name, bannedPlayer.playerIdentifierHash));
        }
    }

    public void addEnabledDLC(DLC_ID dlcID)
    {
        // Duplicates are skipped, so calling this repeatedly for the same DLC is harmless.
        if (!this.enabledDLC.Contains(dlcID))
        {
            this.enabledDLC.Add(dlcID);
        }
    }
    
    public void clearEnabledDLC()
    {
        this.enabledDLC.Clear();
    }

    /// <returns>true if the dlc is enabled and owned.</returns>
    public bool isDLCOwnedAndEnabled(DLC_ID dlcID)
    {
        // NONE stands for content that needs no DLC, so it always counts as available, without
        // checking the list or installation.
        if (dlcID == DLC_ID.NONE)
        {
            return true;
        }

        // Being listed in the park is not enough; the DLC must also be installed locally,
        // otherwise content from it is treated as unavailable.
        return this.enabledDLC.Contains(dlcID) && AssetManager.Instance.isDLCInstalled(dlcID);
    }
    
    public void addEnabledMod(string modIdentifier)
    {
        // Duplicates are skipped so the list stays a set of identifiers.
        if (!this.enabledMods.Contains(modIdentifier))
        {
            this.enabledMods.Add(modIdentifier);
        }
    }
    
    public void clearEnabledMods()
    {
        this.enabledMods.Clear();
    }

    public bool isModEnabled(string modIdentifier)
    {
        return this.enabledMods.Contains(modIdentifier);
    }

    public void addBannedPlayer(BannedPlayer bannedPlayer)
    {
        // No duplicate check is done here; the event fires for every call, even if the player is
        // already listed.
        this.bannedPlayers.Add(bannedPlayer);
        InternalEventManager.Instance.RaiseOnPlayerBanned(bannedPlayer);
    }
    
    public void removeBannedPlayer(string playerIdentifierHash)
    {
        // Only the first entry with a matching hash is removed; an unknown hash returns without
        // raising the unban event.
        BannedPlayer bannedPlayerToRemove = null;
        
        foreach (BannedPlayer bannedPlayer in this.bannedPlayers)
        {
            if (bannedPlayer.playerIdentifierHash == playerIdentifierHash)
            {
                bannedPlayerToRemove = bannedPlayer;
                break;
            }
        }

        if (bannedPlayerToRemove == null)
        {
            return;
        }
        
        this.bannedPlayers.Remove(bannedPlayerToRemove);
        InternalEventManager.Instance.RaiseOnPlayerUnbanned(bannedPlayerToRemove);
    }
}
