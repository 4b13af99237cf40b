/*
 * Holds the label of one category row inside a group.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class CategoryColumnCategory : MonoBehaviour
	{
		public TextMeshProUGUI text;
	}
}
