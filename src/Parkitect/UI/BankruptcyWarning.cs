/*
 * Shows a bankruptcy countdown: the first call while the object is inactive fills in the deadline
 * text and activates it, and every call moves the slider across the 600-unit window by current
 * park time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BankruptcyWarning : MonoBehaviour
	{
		public void update(int bankruptStartTime)
		{
			if (!this.gameObject.activeSelf)
			{
				this.warningText.text = I18N.GetString("Make a profit by the end of {0} or your park will be closed permanently.", new object[]
				{
					TextUtility.formatDate(bankruptStartTime + 600 - 75)
				});
				this.gameObject.SetActive(true);
			}
			// InverseLerp clamps, so the slider stays at 0 before the start and at 1 from start +
			// 600 on; e.g. start 1000 at park time 1300 gives 0.5.
			this.countdownSlider.normalizedValue = Mathf.InverseLerp((float)bankruptStartTime, (float)(bankruptStartTime + 600), (float)ParkInfo.ParkTime);
		}

		[SerializeField]
		private TextMeshProUGUI warningText;

		[SerializeField]
		private Slider countdownSlider;
	}
}
