/*
 * Hover tooltip source: pointer enter asks UITooltipController to show this object's tooltips, and
 * pointer exit, or disabling while hovered, hides them. The text comes from a global string when
 * one is chosen, otherwise from text translated with or without a context.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IExtractString
	{
		public GlobalStrings.GlobalText globalText;

		[Multiline]
		[OnlyVisibleIfAttribute("globalText", GlobalStrings.GlobalText.None)] // show only if global text empty
		public string text;
		
		[OnlyVisibleIfAttribute("globalText", GlobalStrings.GlobalText.None)] // show only if global text empty
		public string context;
		
		private bool hovered;

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.hovered = true;

			UITooltipController.Instance.showTooltip(this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.hovered = false;
			UITooltipController.Instance.hideTooltip();
		}

		public void OnDisable()
		{
 			// Hides only if this tooltip was hovered, so disabling an unhovered object does not
 			// close a tooltip shown for another one.
 			if (this.hovered)
				UITooltipController.Instance.hideTooltip();
		}

		public IEnumerable<object> extractString()
		{
			// With a context, extraction yields the context and text as a pair; otherwise it
			// yields the bare text.
			if(!string.IsNullOrEmpty(context))
				yield return new string[]{context, text};
			else
				yield return text;
		}

		public string getDisplayText()
		{
			if (globalText != GlobalStrings.GlobalText.None)
				return GlobalStrings.getGlobalText(globalText);
			
			if(!string.IsNullOrEmpty(context))
				return I18N.GetParticularString(context, this.text);
			
			return I18N.GetString(this.text);
		}
	}
}
