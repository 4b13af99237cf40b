/*
 * Recolours child Images in repeating colours whenever the children change, cycling through colors
 * by sibling position; children without an Image still use up a position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ZebraStripes : UIBehaviour
	{
		[SerializeField] private Color[] colors;

		void OnTransformChildrenChanged()
		{
			updateStripes();
		}

		void updateStripes()
		{
			int index = 0;
			foreach (Transform child in transform)
			{
				Image image = child.GetComponent<Image>();
				if (image != null)
				{
					image.color = colors[index % colors.Length];
				}
				index++;
			}
		}
	}
}
