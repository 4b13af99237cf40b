namespace Parkitect.UI
{
	/// <summary>
	/// Window for inviting friends into the current multiplayer room. Its content (a toggle per
	/// social platform and an InviteFriendEntry per friend) comes from the prefab.
	/// </summary>
	public class InviteFriendsWindow : UIWindow
	{
	}
}
