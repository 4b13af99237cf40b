/*
 * Stripes a list panel's entry UIs by their bound data index rather than their position,
 * reapplying colours whenever the visible content changes while this component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ZebraStripesList : UIBehaviour
	{
		private UIListPanel m_listPanel;

		/// <summary>
		/// Resolved on first use and cached; expects a UIListPanel on the same GameObject.
		/// </summary>
		protected UIListPanel listPanel
		{
			get
			{
				if (m_listPanel == null)
				{
					m_listPanel = GetComponent<UIListPanel>();
				}

				return m_listPanel;
			}
		}

		[SerializeField] private Color[] colors;
		
		protected override void OnEnable()
		{
			base.OnEnable();
			listPanel.OnVisibleContentChanged += GraphicUpdateComplete;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			listPanel.OnVisibleContentChanged -= GraphicUpdateComplete;
		}

		public void GraphicUpdateComplete()
		{
			foreach (var entryUI in listPanel.getEntryUIs())
			{
				Image image = entryUI.gameObject.GetComponent<Image>();
				if (image != null)
				{
					int entryIndex = listPanel.getBoundEntryIndex(entryUI);
					// Entries with a negative bound index keep their current colour; index 5 with
					// two colours uses colors[1].
					if (entryIndex >= 0)
					{
						image.color = colors[entryIndex % colors.Length];
					}
				}
			}
		}
	}
}
