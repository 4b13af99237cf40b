/*
 * Shows one product effect as a name and an arrow whose colour says whether the change is good and
 * whose tilt gives direction and size. The colour is good when the sign of effectValue matches
 * highIsPositive, and bad otherwise.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ProductEffectEntry : MonoBehaviour
	{
		[SerializeField] private TMPro.TextMeshProUGUI nameText;
		[SerializeField] private UnityEngine.UI.Image effectValueArrow;

		public void setData(string name, bool highIsPositive, float effectValue)
		{
			this.nameText.text = name;

			if (effectValue > 0 && highIsPositive || effectValue < 0 && highIsPositive == false)
				this.effectValueArrow.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
			else
				this.effectValueArrow.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;

			// Small effects tilt 45 degrees and larger ones 90. For example, -0.8 gives 90, then
			// -90, so the final z angle is -180, while 0.3 gives z = -45.
			var effectAngle = 45f;
			if (Mathf.Abs(effectValue) > 0.5f)
				effectAngle *= 2f;

			if (effectValue < 0)
				effectAngle *= -1f;

			this.effectValueArrow.transform.localEulerAngles = new Vector3(0f, 0f, (-90f + effectAngle));
		}
	}
}
