/*
 * Shows one research category as a labelled group of rule rows and offers bulk toggles for them.
 * setObject gathers the scenario's research items whose category matches, sorts them by name
 * ignoring case, and creates a ResearchRuleEntry row for each under content. The two mark-all
 * methods then read and set the toggles of those rows.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ResearchItemCategoryEntry : UIEntry<ResearchCategory>
	{
		[SerializeField]
		private ResearchRuleEntry entryGO;

		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private TextMeshProUGUI categoryLabel;

		public override void setObject(ResearchCategory category)
		{
			List<ResearchItem> researchItems = new List<ResearchItem>();
			// Scans every item in the controller's item dictionary, so building all categories
			// walks the whole dictionary once per category.
			foreach (ResearchItem researchItem in GameController.Instance.park.scenario.research.getItems().Values)
			{
				if (researchItem.category == category.categoryType)
				{
					researchItems.Add(researchItem);
				}
			}
			// Ordinal comparison ignoring case, so "apple" sorts before "Banana" even though
			// uppercase B comes first in plain ordinal order.
			researchItems.Sort((ResearchItem l, ResearchItem r) => string.Compare(l.name, r.name, StringComparison.OrdinalIgnoreCase));
			foreach (ResearchItem researchItem in researchItems)
			{
				ResearchRuleEntry researchRuleEntry = UnityEngine.Object.Instantiate<ResearchRuleEntry>(this.entryGO);
				researchRuleEntry.setObject(researchItem);
				researchRuleEntry.transform.SetParent(this.content, false);
			}
			this.categoryLabel.text = category.name;
			base.setObject(this.entryObject);
		}

		/// <summary>
		/// Sets every entry in this category off when all are on, and on otherwise.
		/// Indexing [0] throws if the category has no items.
		/// </summary>
		public void markAllUnlocked()
		{
			bool allMatch = true;
			bool isOn = this.content.GetComponentsInChildren<ResearchRuleEntry>()[0].unlockedToggle.isOn;
			ResearchRuleEntry[] componentsInChildren = this.content.GetComponentsInChildren<ResearchRuleEntry>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				ResearchRuleEntry researchRuleEntry = componentsInChildren[i];
				// Once allMatch goes false it stays false, so it is true only when every entry matches.
				allMatch = (allMatch && researchRuleEntry.unlockedToggle.isOn == isOn);
			}
			ResearchRuleEntry[] componentsInChildren2 = this.content.GetComponentsInChildren<ResearchRuleEntry>();
			for (int j = 0; j < componentsInChildren2.Length; j++)
			{
				ResearchRuleEntry researchRuleEntry = componentsInChildren2[j];
				researchRuleEntry.unlockedToggle.isOn = !(allMatch && isOn);
			}
		}

		/// <summary>
		/// Works like markAllUnlocked but on the researchable toggles, with the first row as the
		/// reference, and all rows end up off only when every row was on. For example, on, off, on
		/// gives allMatch false, so every row is set on; all off gives allMatch true with isOn
		/// false, so every row is again set on.
		/// </summary>
		public void markAllResearchable()
		{
			bool allMatch = true;
			bool isOn = this.content.GetComponentsInChildren<ResearchRuleEntry>()[0].researchableToggle.isOn;
			ResearchRuleEntry[] componentsInChildren = this.content.GetComponentsInChildren<ResearchRuleEntry>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				ResearchRuleEntry researchRuleEntry = componentsInChildren[i];
				allMatch = (allMatch && researchRuleEntry.researchableToggle.isOn == isOn);
			}
			ResearchRuleEntry[] componentsInChildren2 = this.content.GetComponentsInChildren<ResearchRuleEntry>();
			for (int j = 0; j < componentsInChildren2.Length; j++)
			{
				ResearchRuleEntry researchRuleEntry = componentsInChildren2[j];
				researchRuleEntry.researchableToggle.isOn = !(allMatch && isOn);
			}
		}
	}
}
