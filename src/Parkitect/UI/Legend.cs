/*
 * Panel of color and text rows explaining a visualization. It stays hidden until the first
 * addEntry. Each call then adds one LegendEntry instance under content. The updating indicator
 * starts hidden and is switched by showUpdatingIndicator.
 */
using UnityEngine;

namespace Parkitect.UI    {
/// <summary>
/// Visual aid in explaining the colors used
/// </summary>
public class Legend : MonoBehaviour
{
	[SerializeField] private RectTransform content;
	[SerializeField] private GameObject updatingIndicator;

	private void Awake()
	{
		this.gameObject.SetActive(false);
		this.updatingIndicator.SetActive(false);
	}

	public void addEntry(Color color, string text, Sprite sprite=null)
	{
		this.gameObject.SetActive(true);

		var entry = (LegendEntry) GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.legendEntryGO);

		// worldPositionStays false keeps the prefab's local layout under content.
		entry.transform.SetParent(this.content, false);

		entry.setData(color, text, sprite);
	}

	public void showUpdatingIndicator(bool show)
	{
		this.updatingIndicator.SetActive(show);
	}
}

}
