/*
 * Fills one legend row: it tints the swatch with the color, sets its sprite (null when none is
 * passed) and sets the label text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI    {

/// <summary>
/// Entry for the Legend class
/// </summary>
public class LegendEntry : MonoBehaviour
{
	[SerializeField] private Image legendColor;
	[SerializeField] private TMP_Text legendText;

	public void setData(Color color, string text, Sprite sprite=null)
	{
		this.legendColor.color = color;
		this.legendColor.sprite = sprite;

		this.legendText.text = text;
	}
}

}
