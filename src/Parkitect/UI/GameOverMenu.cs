using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// Menu shown when the park went bankrupt (prefab held by UIAssetManager).
	/// </summary>
	public class GameOverMenu : MonoBehaviour
	{
	}
}
