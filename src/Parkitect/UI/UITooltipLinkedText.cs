/*
 * While the pointer is over a TextMeshPro text, Update checks each frame for the link under the
 * mouse. When that link's ID begins with "tooltip:", it shows the global tooltip string keyed by
 * the rest of the ID, and moving off the link or the text hides it. Pointer enter and exit only
 * toggle the hovered flag and store the camera passed to the hit test.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	/**
	 * Shows a tooltip when a LinkInfo of a .text with the prefix 'tooltip:' is being hovered
	 */
	public class UITooltipLinkedText : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		private TMP_Text text;
		private Camera eventCamera;
		private string hoveredTooltipID;
		private bool hovered = false;

		protected override void Awake()
		{
			base.Awake();
			this.text = GetComponent<TMP_Text>();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.eventCamera = eventData.enterEventCamera;
			this.hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (this.hoveredTooltipID != null)
			{
				UITooltipController.Instance.hideTooltip();
			}

			this.hovered = false;
			this.hoveredTooltipID = null;
		}

		private void Update()
		{
			if (!this.hovered)
			{
				return;
			}

			int linkIndex = TMP_TextUtilities.FindIntersectingLink(this.text, Input.mousePosition, this.eventCamera);
			if (linkIndex >= 0)
			{
				TMP_LinkInfo linkInfo = this.text.textInfo.linkInfo[linkIndex];
				string linkID = linkInfo.GetLinkID();
				// Comparing with the stored ID shows each link's tooltip once rather than every
				// frame.
				if (linkID != this.hoveredTooltipID && linkID.StartsWith("tooltip:"))
				{
					this.hoveredTooltipID = linkID;

					string key = linkID.Remove(0, "tooltip:".Length);
					UITooltipController.Instance.showTooltip(GlobalStrings.tooltips[key]);
				}
			}
			else
			{
				if (this.hoveredTooltipID != null)
				{
					this.hoveredTooltipID = null;
					UITooltipController.Instance.hideTooltip();
				}
			}
		}
	}
}
