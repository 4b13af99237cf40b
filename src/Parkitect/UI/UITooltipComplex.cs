/*
 * Hover trigger that runs a UnityEvent on pointer enter, leaving the tooltip to that event's
 * listeners, and hides the shared tooltip on exit or when disabled while hovered.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Parkitect.UI
{
	public class UITooltipComplex : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public UnityEvent triggerTooltipEvent;

		private bool hovered;

		public void OnPointerEnter(PointerEventData eventData)
		{
			// hovered is only set when there is an event to invoke, so OnDisable hides the tooltip
			// only after a hover that triggered it.
			if (triggerTooltipEvent != null)
			{
				this.hovered = true;
				this.triggerTooltipEvent.Invoke();
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.hovered = false;
			UITooltipController.Instance.hideTooltip();
		}

		public void OnDisable()
		{
			if (this.hovered)
				UITooltipController.Instance.hideTooltip();
		}
	}
}
