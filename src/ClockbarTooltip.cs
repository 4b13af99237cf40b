/*
 * Tooltip that shows the time left in the current in-game month, rewritten every frame while
 * active. show and hide each stop any running coroutine before starting their own. Showing waits
 * 0.25 unscaled seconds unless already active, then sets alpha to 1. Hiding clears alpha and
 * deactivates the object one frame later.
 */
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;

public class ClockbarTooltip : MonoBehaviour
{
	public TextMeshProUGUI tooltipText;

	private CanvasGroup canvasGroup;

	private bool isActive;

	public RectTransform rectTransform { get; private set; }

	private void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		// A month counts as 300 seconds: at 40% progress, 300 * 0.6 = 180 seconds remain, floored
		// to whole seconds.
		int secondsLeft = Mathf.FloorToInt(300f * (1f - Calendar.getMonthProgress()));
		tooltipText.text = I18N.GetString("Time until next month: {0}", TextUtility.formatTimeMinutes(secondsLeft));
	}

	public void show()
	{
		StopAllCoroutines();
		base.gameObject.SetActive(value: true);
		StartCoroutine(animateShow());
	}

	public void hide()
	{
		if (base.gameObject.activeSelf)
		{
			StopAllCoroutines();
			StartCoroutine(animateHide());
		}
	}

	private IEnumerator animateShow()
	{
		if (!isActive)
		{
			yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.25f));
		}
		isActive = true;
		canvasGroup.alpha = 1f;
	}

	private IEnumerator animateHide()
	{
		canvasGroup.alpha = 0f;
		yield return null;
		isActive = false;
		base.gameObject.SetActive(isActive);
	}

	public bool getIsActive()
	{
		return isActive;
	}
}
