/*
 * Invokes the onClickEvent UnityEvent, set in the inspector, when the pointer clicks this UI
 * element; press and release on their own do nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class OnClickTrigger: MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public UnityEvent onClickEvent;

		public void OnPointerDown(PointerEventData eventData) {}

		public void OnPointerUp(PointerEventData eventData) {}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (onClickEvent != null)
			{
				onClickEvent.Invoke();
			}
		}
	}
}
