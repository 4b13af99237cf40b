/*
 * Tab control that pairs each tab button with the child at the same index under a "Content"
 * transform and shows only the open tab's panel. Initialize runs from the base Awake before the
 * first openTab, filling tabPanels and adding a translated tooltip from each panel's
 * UITabSettings. Switching tabs activates the panel, raises onTabChangedBeforeWindowResize and
 * lets the enclosing window frame recompute its minimum size. The base then styles the buttons and
 * raises the change events.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UITabGroup : UITabbedButtons
	{
		private Transform[] tabPanels;
		private Transform contentHolder;
		
		private int changingToTabIndex = 0;

		[SerializeField] protected OnTabChanged onTabChangedBeforeWindowResize;
		
		protected override void Initialize()
		{
			base.Initialize();

			tabPanels = new Transform[tabButtons.Length];
			contentHolder = transform.FindRecursive("Content");
			
			for (int i = 0; i < tabButtons.Length; i++)
			{
				// Buttons beyond the panel count stop the loop, leaving their tabPanels entries
				// null.
				if (i >= contentHolder.childCount)
				{
					Debug.LogError("There are more tab buttons than content panels!");
					return;
				}

				Transform tabPanel = contentHolder.GetChild(i);
				tabPanels[i] = tabPanel;

				//add tooltip with the tab title
				UITabSettings tabSettings = tabPanel.GetComponent<UITabSettings>();
				if (tabSettings != null)
				{
					// A tooltip already on the button is kept as it is.
					if (tabButtons[i].GetComponent<UITooltip>() == null)
					{
						// Note: UITooltip might search for this component on the root object sometime. So we can't
						// just add an empty one here and populate it later
						UITooltip uiTooltip = tabButtons[i].gameObject.AddComponent<UITooltip>();
						uiTooltip.text = I18N.GetString(tabSettings.title);
                    }
				}
			}
		}

		protected override void setTabButtonVisibility(Button tabButton, int tabButtonIndex, bool visible)
		{
			base.setTabButtonVisibility(tabButton, tabButtonIndex, visible);
			// The base may first switch away from a tab that is being hidden; its panel is then
			// deactivated too.
			tabPanels[tabButtonIndex].gameObject.SetActive(visible);
		}

		public void openTab(Transform openedTabPanel)
		{
			// Finds the panel's position in tabPanels; a panel that is not in the array opens
			// nothing.
			int index = 0;
			foreach (Transform tabPanel in tabPanels)
			{
				if (tabPanel == openedTabPanel)
				{
					this.openTab(index);
					return;
				}
				index++;
			}
		}

		public override void openTab(int index)
		{
			int i = 0;
			foreach (Transform tabPanel in tabPanels)
			{
				bool selected = i == index;
				tabPanel.gameObject.SetActive(selected);
				i++;
			}

			// Listeners of onTabChangedBeforeWindowResize read the target through
			// getChangingToTabIndex, because currentOpenTab holds the old index until base.openTab
			// runs.
			this.changingToTabIndex = index;
			this.onTabChangedBeforeWindowResize.Invoke();

			// Panel visibility is already applied at this point, so the minimum size is computed
			// for the newly shown panel.
			UIWindowFrame windowFrame = this.GetComponentInParent<UIWindowFrame>();
			if (windowFrame != null)
				windowFrame.updateMinimumWindowSize();

			base.openTab(index);
		}

		public int getChangingToTabIndex()
		{
			return changingToTabIndex;
		}
	}
}
