/*
 * Pulses the CanvasGroup alpha as |sin(5t)| in unscaled time, repeating about every 0.63 s and
 * starting from zero on each enable. It stays invisible while OptionsMenu.instance is set.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UITagHighlight : MonoBehaviour
	{
		private void Awake()
		{
			this.canvasGroup = base.GetComponent<CanvasGroup>();
		}

		private void OnEnable()
		{
			this.time = 0f;
		}

		private void Update()
		{
			this.time += Time.unscaledDeltaTime;
			this.canvasGroup.alpha = Mathf.Abs(Mathf.Sin(this.time * 5f));
			if (OptionsMenu.instance != null)
			{
				this.canvasGroup.alpha = 0f;
			}
		}

		private CanvasGroup canvasGroup;

		private float time;
	}
}
