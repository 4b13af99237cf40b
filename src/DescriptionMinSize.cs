/*
 * Keeps a LayoutElement's preferred height at the tallest height the rect has reached so far,
 * capped at 40% of the screen height, so the element never shrinks back.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionMinSize : MonoBehaviour
{
	private RectTransform rectTransform;
	private LayoutElement layoutElement;

	private float requiredSize;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		layoutElement = GetComponent<LayoutElement>();
	}

	private void LateUpdate()
	{
		// Skipped, so a rect with no height yet never writes a preferred height of 0.
		if (rectTransform.rect.height <= 0)
			return;

		requiredSize = Mathf.Max(requiredSize, rectTransform.rect.height);
		if (requiredSize > Screen.height * 0.4f)
			layoutElement.preferredHeight = Screen.height * 0.4f;
		else
			layoutElement.preferredHeight = requiredSize;
	}
}
