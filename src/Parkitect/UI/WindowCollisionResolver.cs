/*
 * Base for screen areas that keep windows off them. The controller calls resolveCollision after a
 * titlebar drag and pushOut separately, then clamps to the screen. Each subclass uses the
 * RectTransform cached here in Awake.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public abstract class WindowCollisionResolver : MonoBehaviour
	{
		protected RectTransform rectTransform;

        public abstract void resolveCollision(UIWindowFrame windowFrame);

        public abstract void pushOut(UIWindowFrame windowFrame);

		protected virtual void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
		}
	}
}
