/*
 * Registers this element with UITagSystem under tagString when it starts, and unregisters it when
 * destroyed.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UITag : MonoBehaviour
	{
		public RectTransform rectTransform
		{
			get;
			private set;
		}

		private void Awake()
		{
			this.rectTransform = base.GetComponent<RectTransform>();
		}

		private void Start()
		{
			UITagSystem.Instance.add(this);
		}

		private void OnDestroy()
		{
			// Checking Exists first stops the Instance getter from creating a fresh system during
			// teardown.
			if (UITagSystem.Exists)
			{
				UITagSystem.Instance.remove(this);
			}
		}

		public string tagString;
	}
}
