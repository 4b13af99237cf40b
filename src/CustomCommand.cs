using System;
using UnityEngine;

/// <summary>
/// Carries a mod's own data under an identifier; when it runs, CommandController hands the data to
/// the handler registered for that identifier. Ordered, so every player handles it at the same
/// tick.
/// </summary>
[Serializable]
public class CustomCommand : OrderedCommand
{
    [SerializeField]
    private string identifier;

    [SerializeField]
    private byte[] data;

    public CustomCommand()
    {
    }

    public CustomCommand(string identifier, byte[] data)
    {
        this.identifier = identifier;
        this.data = data;
    }

    public override void run()
    {
        CommandController.Instance.triggerCustomCommand(identifier, data);
    }
}
