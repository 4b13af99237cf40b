using System;
using UnityEngine;

/// <summary>
/// This command only works on the multiplayer. <see cref="MultiplayerCursorAttachmentBuilder"/>.
/// </summary>
[Serializable]
public class ChangeCursorAttachmentColorsCommand : ImmediateBufferedCommand
{
    [SerializeField]
    public Color[] colors;
    
    public override bool triggerOnSend()
    {
        return true;
    }

    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    /// <summary>
    /// Commands older than half a second time out, which keeps bursts of slider changes from piling
    /// up.
    /// </summary>
    public override float getTimeout()
    {
        /*
         * Changing colors will send a command each time it is changed by one of the sliders.
         * These commands get buffered as BufferedCommands and might lead to a lot of commands.
         */
        return 0.5f;
    }

    public ChangeCursorAttachmentColorsCommand()
    {
    }
	
    public ChangeCursorAttachmentColorsCommand(Color[] colors)
    {
        this.colors = colors;
    }

    public override void run()
    {        
        // The sender already shows its own colors, but a replay of its own command is still
        // applied.
        if (this.isOwnCommand && !this.isReplayCommand)
        {
            return;
        }

        // Cursor updates are ignored until this client has fully joined, since other players'
        // cursor states may not exist yet.
        if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
        {
            return;
        }
        
        NetworkState state;
        if (!CommandController.Instance.multiplayerController.tryGetStateForNetworkID(this.sender.getID(), out state))
        {
            return;
        }

        MultiplayerCursorAttachmentBuilder builder = state.cursorData.cursor.getAttachedObject() as MultiplayerCursorAttachmentBuilder;
        if (builder != null)
        {
            builder.setColors(this.colors);
        }
    }
}
