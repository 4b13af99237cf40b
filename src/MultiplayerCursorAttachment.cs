/*
 * Cursor attachment base: each hook gets the cursor and does nothing unless overridden.
 */
using Parkitect.UI;

public abstract class MultiplayerCursorAttachment
{
	public virtual void onAttach(MultiplayerCursor cursor)
	{
	}

	public virtual void onFirstBecameVisible(MultiplayerCursor cursor)
	{
	}

	public virtual void onDetach(MultiplayerCursor cursor)
	{
	}

	public virtual void update(MultiplayerCursor cursor)
	{
	}
}
