/*
 * Dropdown for a split button, toggled by clickOpen and closed by a left click outside its
 * content. open and close each stop the running animation before starting theirs, so only one runs
 * at a time. Opening activates the dropdown and enables interaction at once, then fades alpha in.
 * Closing disables interaction at once, fades out, then deactivates the dropdown.
 */
using System.Collections;
using UnityEngine;

public class SplitButton : MonoBehaviour
{
	[SerializeField]
	private RectTransform dropdown;

	[SerializeField]
	private RectTransform dropdownContent;

	[SerializeField]
	private CanvasGroup dropdownCanvasGroup;

	private bool isOpen;

	private Coroutine openCloseCoroutine;

	private void Awake()
	{
		dropdown.gameObject.SetActive(value: false);
	}

	private void Update()
	{
		// Only dropdownContent counts as inside, so clicks elsewhere close the open dropdown.
		if (isOpen && Input.GetKeyDown(KeyCode.Mouse0) && !RectTransformUtility.RectangleContainsScreenPoint(dropdownContent, Input.mousePosition))
		{
			close();
		}
	}

	public void clickOpen()
	{
		if (isOpen)
		{
			close();
		}
		else
		{
			open();
		}
	}

	private void open()
	{
		isOpen = true;
		if (openCloseCoroutine != null)
		{
			StopCoroutine(openCloseCoroutine);
		}
		openCloseCoroutine = StartCoroutine(animateOpen());
	}

	private IEnumerator animateOpen()
	{
		dropdown.gameObject.SetActive(value: true);
		dropdownCanvasGroup.interactable = true;
		dropdownCanvasGroup.blocksRaycasts = true;
		float t = 0f;
		while (t < 1f)
		{
			// The fade lasts 0.2 unscaled seconds: each frame adds five times the frame time,
			// about 12 frames at 60 fps.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
			dropdownCanvasGroup.alpha = t;
			yield return null;
		}
	}

	private void close()
	{
		isOpen = false;
		if (openCloseCoroutine != null)
		{
			StopCoroutine(openCloseCoroutine);
		}
		openCloseCoroutine = StartCoroutine(animateClose());
	}

	private IEnumerator animateClose()
	{
		dropdownCanvasGroup.interactable = false;
		dropdownCanvasGroup.blocksRaycasts = false;
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
			dropdownCanvasGroup.alpha = 1f - t;
			yield return null;
		}
		dropdown.gameObject.SetActive(value: false);
	}
}
