/*
 * Builds one category entry per research category under the content transform when the tab wakes,
 * iterating a copy of the controller's category list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class ResearchEditorTab : MonoBehaviour
	{
		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private ResearchItemCategoryEntry entryGO;

		private void Awake()
		{
			foreach (ResearchCategory current in new List<ResearchCategory>(GameController.Instance.park.scenario.research.getCategories()))
			{
				ResearchItemCategoryEntry researchItemCategoryEntry = UnityEngine.Object.Instantiate<ResearchItemCategoryEntry>(this.entryGO);
				researchItemCategoryEntry.setObject(current);
				// Passing false keeps the prefab's local layout values instead of its world
				// position.
				researchItemCategoryEntry.transform.SetParent(this.content, false);
			}
		}
	}
}
