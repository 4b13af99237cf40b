/*
 * Holds a serializable command that applies a path style and colors to one path, found by object
 * ID, and then, for commands from another player or replays, shows that sender's construct cursor
 * at the path. run looks the path up again each time, so it does nothing if the object no longer
 * exists. The style is changed before the colors are set.
 */
using UnityEngine;

[System.Serializable]
public class ChangePathStyleCommand : OrderedCommand
{
    [SerializeField]
    private uint objectID;
    [SerializeField]
    private Color[] colors;
    [SerializeField]
    private string styleID;

    public ChangePathStyleCommand()
    {
    }

    public ChangePathStyleCommand(Path path, string styleID, Color[] colors)
    {
        this.objectID = path.objectID;
        this.colors = colors;
        this.styleID = styleID;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public override void run()
    {
	    // The command stores only the ID, so the path is resolved on each run.
	    Path path = GameController.Instance.getSerializedObject<Path>(objectID);
	    if (path == null) return;

	    path.changePathStyle(styleID);
    
	    CustomColors customColors = path.GetComponent<CustomColors>();
	    if (customColors != null)
	    {
		    // The colors fade in outside multiplayer or on a high-detail call. Otherwise they are
		    // set at once.
		    if (!CommandController.Instance.isInMultiplayerMode() || isHighDetailCall)
		    {
			    customColors.setColorsAndFade(colors);
		    }
		    else
		    {
			    customColors.setColors(colors);
		    }
	    }
	    
	    // This runs only for commands not issued locally, or for replays, and only when the sender
	    // has a network state.
	    if ((!isOwnCommand || isReplayCommand) && CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
	    {
		    state.cursorData.cursor.attachObject(null);
		    state.cursorData.cursor.setCursor(CursorType.CONSTRUCT);
		    state.cursorData.cursor.setRotation(Quaternion.identity);
		    state.cursorData.show();
		    // The cursor is shown, moved to the path's center, and then hidden again.
		    CommandController.Instance.multiplayerController.updateCursor(sender, path.centerPosition);
		    state.cursorData.hide(false);
	    }        
    }
}
