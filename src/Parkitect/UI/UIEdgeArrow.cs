using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// Arrow on the edge of a tooltip that points at a spot on the screen: it sits where the line
	/// from the tooltip's pivot (its centre) to the spot leaves the tooltip's rectangle, turned along that line.
	/// </summary>
	public class UIEdgeArrow : MonoBehaviour
	{
		[SerializeField] private Image image;

		public void setPointTo(Vector3 screenPosition)
		{
			RectTransform parent = transform.parent != null ? transform.parent.GetComponent<RectTransform>() : null;
			if (parent == null)
				return;

			Vector2 direction = (Vector2)(screenPosition - parent.position);
			if (direction.sqrMagnitude < 0.0001f)
				return;

			Vector2 halfSize = parent.rect.size * 0.5f;
			float scale = Mathf.Min(halfSize.x / Mathf.Max(Mathf.Abs(direction.x), 0.0001f), halfSize.y / Mathf.Max(Mathf.Abs(direction.y), 0.0001f));
			transform.localPosition = direction * Mathf.Min(scale, 1f);
			transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		}

		public void setColor(Color color)
		{
			image.color = color;
		}
	}
}
