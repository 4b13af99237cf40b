/*
 * Shows one research item as a row whose two toggles read and write that item's ResearchRule,
 * creating the rule on first change when the scenario has none for the item's referenceName.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ResearchRuleEntry : UIEntry<ResearchItem>
	{
		public Toggle unlockedToggle;

		public Toggle researchableToggle;

		[SerializeField]
		private TextMeshProUGUI nameLabel;

		private ResearchController researchController;

		private void Awake()
		{
			this.researchController = GameController.Instance.park.scenario.research;
		}

		public override void setObject(ResearchItem item)
		{
			this.nameLabel.text = item.name;
			ResearchRule rule = GameController.Instance.park.scenario.research.getRule(item.referenceName);
			// With no rule the toggles keep whatever state they already had. getObject still
			// returns the previous item here because base.setObject runs last.
			if (rule != null)
			{
				this.unlockedToggle.isOn = rule.isUnlocked;
				this.researchableToggle.isOn = rule.canUnlock;
			}
			base.setObject(item);
		}

		public void setUnlocked(bool value)
		{
			if (this.getObject() == null)
			{
				return;
			}
			// A missing rule is created with this value and registered with the controller cached
			// in Awake, and later calls find and update it.
			ResearchRule rule = GameController.Instance.park.scenario.research.getRule(this.getObject().referenceName);
			if (rule == null)
			{
				rule = new ResearchRule
				{
					name = this.getObject().referenceName,
					isUnlocked = value
				};
				this.researchController.addRule(rule);
			}
			rule.isUnlocked = value;
		}

		public void setResearchable(bool value)
		{
			if (this.getObject() == null)
			{
				return;
			}
			ResearchRule rule = GameController.Instance.park.scenario.research.getRule(this.getObject().referenceName);
			if (rule == null)
			{
				rule = new ResearchRule
				{
					name = this.getObject().referenceName,
					canUnlock = value
				};
				this.researchController.addRule(rule);
			}
			rule.canUnlock = value;
		}
	}
}
