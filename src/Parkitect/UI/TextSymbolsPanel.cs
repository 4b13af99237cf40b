/*
 * Wires every child Button so that a click inserts that button's label text into
 * pathTextSignInfoWindow.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TextSymbolsPanel : MonoBehaviour
	{
		private void Awake()
		{
			Button[] componentsInChildren = base.GetComponentsInChildren<Button>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Button button = componentsInChildren[i];
				string symbolCode = button.GetComponentInChildren<Text>().text;
				// The label is read at click time, and the per-iteration button variable gives
				// each listener its own button.
				button.onClick.AddListener(delegate()
				{
					this.pathTextSignInfoWindow.insertSymbol(button.GetComponentInChildren<Text>().text);
				});
			}
		}

		public PathTextSignInfoWindow pathTextSignInfoWindow;
	}
}
