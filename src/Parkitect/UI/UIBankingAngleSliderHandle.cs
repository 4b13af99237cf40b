/*
 * Caches its RectTransform in Awake so the banking angle slider can move the handle and read its
 * height.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIBankingAngleSliderHandle : MonoBehaviour
	{
		public RectTransform rectTransform { get; private set; }

		#region Methods

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		#endregion Methods
	}
}
