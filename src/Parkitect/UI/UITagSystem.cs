/*
 * Keeps a lazily created singleton that maps tag strings to registered UITag elements, plus a set
 * of tag strings to highlight. Each frame, Update draws a pooled highlight rectangle over each
 * highlighted tag whose element is active, sits under a Canvas and has no WindowMinimizer parent,
 * then hides the unused pool entries. A highlight request may name a tag that isn't registered
 * yet; it appears once a matching UITag registers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class UITagSystem : MonoBehaviour
	{
		public static UITagSystem Instance
		{
			get
			{
				// Creates a new GameObject holding the system on first access, or after the
				// previous instance was destroyed.
				if (UITagSystem.__instance == null)
				{
					GameObject gameObject = new GameObject("UITagSystem");
					UITagSystem.__instance = gameObject.AddComponent<UITagSystem>();
				}
				return UITagSystem.__instance;
			}
		}

		public static bool Exists
		{
			get
			{
				return UITagSystem.__instance != null;
			}
		}

		private void Update()
		{
			int shownCount = 0;
			foreach (string key in this.highlights)
			{
				UITag uitag = null;
				if (this.tags.TryGetValue(key, out uitag) && uitag.gameObject.activeInHierarchy)
				{
					// Highlight objects are pooled and grow on demand. Entries past shownCount are hidden
					// at the end of the frame.
					if (shownCount >= this.highlightObjects.Count)
					{
						RectTransform newHighlight = UnityEngine.Object.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.highlightGO);
						this.highlightObjects.Add(newHighlight);
					}
					Canvas canvas = uitag.GetComponentInParent<Canvas>();
					if (!(canvas == null) && !uitag.gameObject.FindParentWithTag("WindowMinimizer"))
					{
						RectTransform rectTransform = this.highlightObjects[shownCount];
						rectTransform.gameObject.SetActive(true);
						rectTransform.SetParent(canvas.transform);
						// Making it the last sibling renders it above the canvas's other children.
						rectTransform.SetAsLastSibling();
						Vector3[] corners = new Vector3[4];
						uitag.rectTransform.GetWorldCorners(corners);
						// World corners run bottom-left, top-left, top-right, bottom-right, so
						// corners[2] minus corners[0] is the diagonal. For example, corners
						// (100,50) and (300,90) give a 204 by 44 highlight centred at (200,70),
						// which includes 4 units of margin.
						Vector3 diagonal = corners[2] - corners[0];
						rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(diagonal.x) + 4f);
						rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(diagonal.y) + 4f);
						rectTransform.anchoredPosition = canvas.transform.InverseTransformPoint(corners[0] + diagonal / 2f);
						shownCount++;
					}
				}
			}
			for (int i = shownCount; i < this.highlightObjects.Count; i++)
			{
				this.highlightObjects[i].gameObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			UITagSystem.__instance = null;
		}

		public void add(UITag tag)
		{
			// The first tag registered under a string wins; later tags with the same string are
			// ignored.
			if (this.exists(tag.tagString))
			{
				return;
			}
			this.tags.Add(tag.tagString, tag);
		}

		public void remove(UITag tag)
		{
			this.tags.Remove(tag.tagString);
		}

		public bool exists(string tagString)
		{
			return this.tags.ContainsKey(tagString);
		}

		public void highlight(string tagString, bool enabled = true)
		{
			if (enabled)
			{
				// The collection is a set, so repeated highlight calls for one string add nothing
				// extra.
				this.highlights.Add(tagString);
				return;
			}
			this.highlights.Remove(tagString);
		}

		public void clearAllHighlights()
		{
			this.highlights.Clear();
		}

		private Dictionary<string, UITag> tags = new Dictionary<string, UITag>();

		private HashSet<string> highlights = new HashSet<string>();

		private List<RectTransform> highlightObjects = new List<RectTransform>();

		private static UITagSystem __instance;
	}
}
