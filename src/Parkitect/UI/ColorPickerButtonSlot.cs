/*
 * Lets colors be dragged between slots of a ColorPickerButton. During a drag a dragBox filled with
 * the slot's color is moved to the windows root and follows the mouse; dropping onto another slot
 * swaps the two colors, or copies the dragged one when left Alt is held. All writes go through the
 * owning button's indexer, so slot images update and change events fire.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ColorPickerButtonSlot : MonoBehaviour, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEndDragHandler, UnityEngine.EventSystems.IDropHandler
	{
		/// <summary>
		/// Set by ColorPickerButton when the slot is created; used as this slot's position in the
		/// owner's colors.
		/// </summary>
		public int index { get; set; }

		[SerializeField]
		private RectTransform dragBox;

		private ColorPickerButton button;

		void Start ()
		{
			this.button = this.gameObject.GetComponentInParent<ColorPickerButton>();
			this.dragBox.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			// An active dragBox has been moved under the windows root by OnBeginDrag, so it would
			// outlive this slot unless destroyed here.
			if (this.dragBox != null && this.dragBox.gameObject.activeSelf)
				GameObject.Destroy(this.dragBox.gameObject);
		}

		void OnDisable()
		{
			if (this.dragBox != null && this.dragBox.gameObject.activeSelf)
			{
				this.dragBox.gameObject.SetActive(false);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (this.dragBox == null)
				return;

			this.dragBox.gameObject.SetActive(true);
			this.dragBox.GetComponent<Image>().color = this.GetComponent<Image>().color;
			// Moved to the top-level windows transform and placed last so it draws above other
			// windows.
			this.dragBox.SetParent(UIWindowsController.Instance.rectTransform);
			this.dragBox.SetAsLastSibling();
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (this.dragBox == null)
				return;

			this.dragBox.SetParent(this.transform);
			this.dragBox.gameObject.SetActive(false);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (this.dragBox != null)
			{
				this.dragBox.position = Input.mousePosition;
			}
		}

		public void OnDrop(PointerEventData eventData)
		{
			if (this.dragBox == null || eventData.pointerDrag == null)
				return;

			var dragButtonSlot = eventData.pointerDrag.GetComponent<ColorPickerButtonSlot>();
			if (dragButtonSlot == null)
				return;

			// The dragged color is read before any write, because a swap overwrites the source
			// slot first.
			var color = dragButtonSlot.button[dragButtonSlot.index];
			if (!Input.GetKey(KeyCode.LeftAlt))
			{
				// alt-drop is for clone colors
				dragButtonSlot.button[dragButtonSlot.index] = this.button[this.index];
			}
			this.button[this.index] = color;
		}
	}
}
