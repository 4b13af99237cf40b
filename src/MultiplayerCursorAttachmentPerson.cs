/*
 * Cursor attachment that carries a picked-up person. Each update runs the base update first and
 * then moves the person to the cursor's world position; a null person is skipped.
 */
using Parkitect.UI;
using UnityEngine;

internal class MultiplayerCursorAttachmentPerson : MultiplayerCursorAttachment
{
	public Person person { get; private set; }

	public MultiplayerCursorAttachmentPerson(Person person)
	{
		this.person = person;
	}

	public override void update(MultiplayerCursor cursor)
	{
		base.update(cursor);
		if (person != null)
		{
			person.transform.position = cursor.worldPosition;
		}
	}
}
