/*
 * Row of tab buttons found under a "Tabs" child; the open tab is drawn at activeAlpha and the rest
 * at inactiveAlpha. Clicks, the PreviousTab and NextTab keys, and hiding the open tab all lead to
 * openTab. openTab updates the buttons, records currentOpenTab and raises both the serialized
 * onTabChanged and the OnTabChanged event. A tab counts as available only while its button
 * GameObject is active and its Button component is enabled, and key cycling skips unavailable
 * tabs.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UITabbedButtons : MonoBehaviour
	{
		public delegate void OnTabChangedHandler();

		public event OnTabChangedHandler OnTabChanged;

		public float inactiveAlpha = 0.35f;
		public float activeAlpha = 1;

		protected Button[] tabButtons;

		protected int currentOpenTab { get; private set; } = 0;

		[SerializeField] protected OnTabChanged onTabChanged;

		protected virtual void Awake()
		{
			this.Initialize();

			// Opens the first available tab; if none is available, no tab is opened and
			// currentOpenTab stays 0.
			for (int index = 0; index < tabButtons.Length; index++)
			{
				if (isTabAvailable(index))
				{
					openTab(index);
					break;
				}
			}
		}

		protected virtual void Initialize()
		{
			// Passing true includes inactive buttons, so hidden tabs keep their index.
			tabButtons = this.transform.FindRecursive("Tabs").GetComponentsInChildren<Button>(true);

			for (int i = 0; i < tabButtons.Length; i++)
			{
				// A fresh copy per iteration gives each listener its own index instead of the loop
				// variable's final value.
				int tabIndex = i;
				tabButtons[i].onClick.AddListener(() => { openTab(tabIndex); });
			}
		}

		public void hideTab(Button tabButton)
		{
			int buttonIndex = System.Array.IndexOf(this.tabButtons, tabButton);
			if (buttonIndex >= 0)
				this.setTabButtonVisibility(tabButton, buttonIndex, false);
		}

		public void unhideTab(Button tabButton)
		{
			int buttonIndex = System.Array.IndexOf(this.tabButtons, tabButton);
			if (buttonIndex >= 0)
				this.setTabButtonVisibility(tabButton, buttonIndex, true);
		}

		protected virtual void setTabButtonVisibility(Button tabButton, int tabButtonIndex, bool visible)
		{
			// Hiding the open tab first moves to the previous available tab, so a visible tab
			// stays open.
			if (this.currentOpenTab == tabButtonIndex)
				if (visible == false)
					this.previousTab();

			tabButton.gameObject.SetActive(visible);
		}

		public void Update()
		{
			// Tab keys are ignored while typing into an input field.
			if (UIUtility.isInputFieldFocused())
				return;

			if (InputManager.getKeyUp("PreviousTab"))
			{
				this.previousTab();
			}

			if (InputManager.getKeyUp("NextTab"))
				this.nextTab();
		}

		private void previousTab()
		{
			// Walks backwards with wraparound and never revisits the current tab: with 4 tabs and
			// tab 0 open it tries 3, 2, then 1. If none is available, nothing changes.
			for (int i = 1; i < this.tabButtons.Length; i++)
			{
				int index = (this.currentOpenTab - i + this.tabButtons.Length) % this.tabButtons.Length;
				if (isTabAvailable(index))
				{
					this.openTab(index);
					break;
				}
			}
		}

		private void nextTab()
		{
			for (int i = 1; i < this.tabButtons.Length; i++)
			{
				// The same walk forwards: with 4 tabs and tab 2 open it tries 3, 0, then 1.
				int index = (this.currentOpenTab + i) % this.tabButtons.Length;
				if (isTabAvailable(index))
				{
					this.openTab(index);
					break;
				}
			}
		}

		protected bool isTabAvailable(int index)
		{
			return this.tabButtons[index].gameObject.activeSelf && this.tabButtons[index].enabled;
		}

		public virtual void openTab(int index)
		{
			for (int i = 0; i < this.tabButtons.Length; i++)
			{
				bool selected = i == index;

				// ColorBlock is a struct, so it is edited as a copy and must be written back for
				// the change to take effect.
				var colorBlock = this.tabButtons[i].colors;
				Color color = colorBlock.normalColor;

				color.a = selected ? activeAlpha : inactiveAlpha;

				colorBlock.normalColor = color;

				this.tabButtons[i].colors = colorBlock;


				if (selected)
				{
					this.tabButtons[i].Select();

					// The tab sound plays only when the index actually changes, checked before
					// currentOpenTab is updated below.
					if (currentOpenTab != index)
						ScriptableSingleton<SoundAssetManager>.Instance.uiTab.play2D(-1);
				}
			}

			this.currentOpenTab = index;
			this.onTabChanged.Invoke();

			if (this.OnTabChanged != null)
				this.OnTabChanged();
		}

		public int getTabIndex()
		{
			return this.currentOpenTab;
		}
	}
}
