/*
 * Toggle that switches its parent input field between plain and masked text and swaps its icon to
 * match.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RevealPasswordToggle : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private Sprite offSprite;

	[SerializeField]
	private Sprite onSprite;

	private Toggle toggle;

	private TMP_InputField inputField;

	private void Awake()
	{
		inputField = GetComponentInParent<TMP_InputField>();
		toggle = GetComponentInParent<Toggle>();
		// Starts on when the field already shows plain text, so the toggle matches the current
		// masking.
		toggle.isOn = inputField.contentType == TMP_InputField.ContentType.Standard;
	}

	public void onToggleValueChanged(bool value)
	{
		image.sprite = (value ? onSprite : offSprite);
		inputField.contentType = (value ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password);
		// Forces the label to redraw so the new masking shows at once.
		inputField.ForceLabelUpdate();
	}
}
