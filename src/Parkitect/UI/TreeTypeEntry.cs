/*
 * Caches the entry's Toggle after the base Awake and fixes the downscale size to 1.
 */
using Parkitect.UI;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TreeTypeEntry : UIItemEntry
	{
		public Toggle toggle
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			this.toggle = base.GetComponent<Toggle>();
		}

		protected override float getDownscaleObjectRenderBelowSize()
		{
			return 1f;
		}
	}
}
