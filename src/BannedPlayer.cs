/// <summary>
/// A player banned from a park's multiplayer sessions, kept in the park settings by name and by
/// the hash of the player's identifier.
/// </summary>
[CommandData]
public class BannedPlayer : SerializedRawObject
{
    [Serialized]
    public string name;

    [Serialized]
    public string playerIdentifierHash;

    public BannedPlayer()
    {
    }

    public BannedPlayer(string name, string playerIdentifierHash)
    {
        this.name = name;
        this.playerIdentifierHash = playerIdentifierHash;
    }
}
