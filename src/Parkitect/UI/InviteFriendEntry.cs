using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// One friend in the invite window (prefab held by UIAssetManager).
	/// </summary>
	public class InviteFriendEntry : MonoBehaviour
	{
	}
}
