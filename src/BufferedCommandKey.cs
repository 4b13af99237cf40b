using System;

/**
 * key for the commandBuffer that contains all the commands that where synchronized
 * from network while the root command is still executing.
 */
public struct BufferedCommandKey {
	public Type commandType;
	public AbstractNetworkClient.INetworkPlayer toNetworkPlayer;
	public uint context;

	public bool Equals(BufferedCommandKey other) {
		// Players are compared by reference, while GetHashCode uses their ID.
		return Equals(this.commandType, other.commandType) && this.toNetworkPlayer == other.toNetworkPlayer && this.context == other.context;
	}

	public override bool Equals(object obj) {
		if (obj is BufferedCommandKey) {
			var myObj = (BufferedCommandKey) obj;
			return this.Equals(myObj);
		}
		return false;
	}

	public override int GetHashCode() {
		unchecked {
			// 397 is an odd prime multiplier; a null player hashes as -1 so it differs from ID 0.
			return (((this.commandType != null ? this.commandType.GetHashCode() : 0) * 397) ^ (this.toNetworkPlayer != null ? this.toNetworkPlayer.getID() : -1)) * 397 ^ (int) this.context;
		}
	}
}
