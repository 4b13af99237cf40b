/*
 * Shows the uncategorized-attractions tab only when AssetManager reports at least one
 * uncategorized attraction.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class AttractionBuilderWindow : MonoBehaviour
	{
		[SerializeField]
		private GameObject uncategorizedAttractionsTab;

		private void Awake()
		{
			if (ScriptableSingleton<AssetManager>.Instance.getUncategorizedAttractions().Count > 0)
				uncategorizedAttractionsTab.gameObject.SetActive(true);
			else
				uncategorizedAttractionsTab.gameObject.SetActive(false);
		}
	}
}
