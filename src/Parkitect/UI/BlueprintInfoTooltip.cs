/*
 * Fills a tooltip with a blueprint's name, cost, optional manufacturer, description and preview
 * image. Callers may then add extra text, such as a reason the blueprint cannot be built, below
 * the description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintInfoTooltip : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI nameText;
		[SerializeField] private TextMeshProUGUI manufacturerNameText;
		[SerializeField] private TextMeshProUGUI descriptionText;
		[SerializeField] private TextMeshProUGUI priceText;
		[SerializeField] private RawImage image;

		private Color originalColor;

		private void Awake()
		{
			// Stored so setBlueprintFile can reset the description colour each time it fills the
			// tooltip.
			originalColor = descriptionText.color;
		}

		public void setBlueprintFile(BlueprintFile blueprintFile)
		{
			nameText.text = blueprintFile.getName();
			priceText.text = "~" + TextUtility.formatMoney(blueprintFile.blueprintHeader.approximateCost);
			if (string.IsNullOrEmpty(blueprintFile.blueprintHeader.manufacturerName))
			{
				manufacturerNameText.gameObject.SetActive(false);
			}
			else
			{
				// The manufacturer is shown through a localized "by {0}" pattern, unlike the plain
				// name in list rows.
				manufacturerNameText.text = I18N.GetString("by {0}", blueprintFile.blueprintHeader.manufacturerName);
			}

			var description = blueprintFile.getDescription();
			if (string.IsNullOrEmpty(description))
			{
				descriptionText.gameObject.SetActive(false);
			}
			else
			{
				descriptionText.text = description;
				descriptionText.color = originalColor;
			}

			// Preview loading and unloading is handled by BlueprintFile; this only shows the
			// texture.
			image.texture = blueprintFile.getPreviewImage();
		}

		public void addText(string additionalText)
		{
			// A blank line separates added text from existing text; when the text is empty, it is
			// added without a gap.
			if (!string.IsNullOrEmpty(descriptionText.text))
			{
				additionalText = "\n\n" + additionalText;
			}

			descriptionText.text += additionalText;
		}
	}
}
