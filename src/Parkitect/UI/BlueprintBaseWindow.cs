/*
 * Lets a subclass window narrow its blueprint picker to entries that match a reference name.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public abstract class BlueprintBaseWindow : UIWindow
	{
		[SerializeField] protected BlueprintPicker blueprintPicker;

		public void loadFilteredBy(string referenceName)
		{
			blueprintPicker.loadFilteredBy(referenceName);
		}
	}
}
