/*
 * Hover and click target on the off-screen arrow: while it is hovered, isHovered pauses the owning
 * ping's lifetime, and a click pans the camera to the ping's world position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class MultiplayerCursorPingDirectionArrow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		[SerializeField] private MultiplayerCursorPing ping;

		private bool hovered;
		private float defaultAlpha;

		public bool isHovered()
		{
			return hovered;
		}

		/// <summary>
		/// Clearing the flag here means a hidden arrow never holds the ping's countdown.
		/// </summary>
		private void OnDisable()
		{
			this.hovered = false;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.hovered = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			GameController.Instance.cameraController.panTo(this.ping.worldPosition, false);
		}
	}
}
