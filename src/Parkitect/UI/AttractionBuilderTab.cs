/*
 * A builder tab that lists the attractions available to build. Depending on a serialized flag, it
 * shows either the attractions whose category tag begins with the tab's tag, or the uncategorized
 * ones, and it closes its window once a build starts.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.Assertions;

namespace Parkitect.UI
{
	public class AttractionBuilderTab : BuilderTab
	{
		[SerializeField]
		private bool showUncategorizedAttractions = false;
		
		protected override void Awake()
		{
			base.Awake();
			this.minimizeWithActiveBuilder = true;
		}

		protected override void addItems()
		{
			if (!showUncategorizedAttractions)
			{
				foreach(var attraction in ScriptableSingleton<AssetManager>.Instance.getAttractionObjects() )
				{
					// Case-insensitive prefix match, so any category tag that begins with this
					// tab's tag is listed, and only if the attraction is available.
					if (attraction.getCategoryTag().StartsWith(categoryTag, StringComparison.OrdinalIgnoreCase) && attraction.isAvailable())
					{
						this.addItem(attraction);
					}
				}
			}
			else
			{
				foreach (var attraction in ScriptableSingleton<AssetManager>.Instance.getUncategorizedAttractions())
				{
					if (attraction.isAvailable())
					{
						this.addItem(attraction);
					}
				}
			}
		}
		
		protected override void onBuildTriggered()
		{
			base.onBuildTriggered();
			// After the base build handling runs, the enclosing window frame is closed.
			GetComponentInParent<UIWindowFrame>().close();
		}
	}
}
