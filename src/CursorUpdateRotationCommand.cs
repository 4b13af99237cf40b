/*
 * Sends a cursor rotation packed into 16 bits. The constructor quantises each Euler angle into 32
 * steps of 11.25 degrees and packs the three steps. run unpacks them for a remote sender and
 * applies the rotation to that player's cursor.
 */
using UnityEngine;

[System.Serializable]
public class CursorUpdateRotationCommand : ImmediateCommand
{
	/// <summary>
	/// Bits 10 to 14 hold the X step, bits 5 to 9 the Y step and bits 0 to 4 the Z step.
	/// </summary>
	[SerializeField]
	private ushort rotation;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public CursorUpdateRotationCommand()
	{
	}

	public CursorUpdateRotationCommand(Quaternion rotation)
	{
		Vector3 eulerAngles = rotation.eulerAngles;
		eulerAngles.x = (eulerAngles.x + 360f) % 360f;
		eulerAngles.y = (eulerAngles.y + 360f) % 360f;
		eulerAngles.z = (eulerAngles.z + 360f) % 360f;
		// Rounding can give 32, which % 32 wraps to step 0. For example, 355 degrees gives 31.56,
		// rounded to 32, so step 0.
		ushort stepX = (ushort)(Mathf.RoundToInt(eulerAngles.x * 32f / 360f) % 32);
		ushort stepY = (ushort)(Mathf.RoundToInt(eulerAngles.y * 32f / 360f) % 32);
		ushort stepZ = (ushort)(Mathf.RoundToInt(eulerAngles.z * 32f / 360f) % 32);
		// Example: X 90, Y 0, Z 180 gives steps 8, 0 and 16, which pack to 8 << 10 | 16 = 8208.
		this.rotation = (ushort)((uint)(stepX << 10) | (uint)(stepY << 5) | stepZ);
	}

	public override void run()
	{
		if (!isOwnCommand || isReplayCommand)
		{
			if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
			{
				return;
			}
			if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
			{
				int stepX = (rotation >> 10) & 0x1F;
				int stepY = (rotation >> 5) & 0x1F;
				int stepZ = rotation & 0x1F;
				// Step 8 decodes back to 90 degrees, so angles survive only to the nearest 11.25
				// degrees.
				float rotationX = (float)stepX / 32f * 360f;
				float rotationY = (float)stepY / 32f * 360f;
				float rotationZ = (float)stepZ / 32f * 360f;
				state.cursorData.cursor.setRotation(Quaternion.Euler(rotationX, rotationY, rotationZ));
			}
		}
	}
}
