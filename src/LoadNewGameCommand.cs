/*
 * Asks peers to load a game given a savegame URL, a flag for a new park and optional park
 * settings. Run forwards these to onLoadGame, and two getters expose the new-park flag and the
 * settings.
 */
using System;
using UnityEngine;

[Serializable]
internal class LoadNewGameCommand : ImmediateCommand
{
    [SerializeField]
    private string savegameUrl;

    [SerializeField]
    private bool newPark;

    [SerializeField]
    private ParkSettings parkSettings;

    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    public LoadNewGameCommand()
    {
    }

    /// <summary>
    /// When parkSettings is omitted it stays null, and both onLoadGame and getParkSettings then
    /// receive null.
    /// </summary>
    public LoadNewGameCommand(string savegameUrl, bool newPark, ParkSettings parkSettings = null)
    {
        this.savegameUrl = savegameUrl;
        this.newPark = newPark;
        this.parkSettings = parkSettings;
    }

    public override void run()
    {
        // The copy flagged isOwnCommand returns here, so only other copies call onLoadGame.
        if (this.isOwnCommand)
        {
            return;
        }

        CommandController.Instance.multiplayerController.onLoadGame(savegameUrl, newPark, parkSettings);
    }

    public bool getNewPark()
    {
        return newPark;
    }

    public ParkSettings getParkSettings()
    {
        return parkSettings;
    }
}
