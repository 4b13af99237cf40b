/*
 * Carries one world position, which its constructor sets, as the command's only data.
 */
using UnityEngine;

public class GuestSpawnCommand : OrderedCommand
{
    [SerializeField]
    private Vector3 position;

    public GuestSpawnCommand()
    {
    }

    public GuestSpawnCommand(Vector3 position)
    {
        this.position = position;
    }

    public override void run()
    {
    }
}
