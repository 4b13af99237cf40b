/*
 * Shows one saved blueprint file in a toggle list with its name, manufacturer, cost, description,
 * file name and date. It keeps the path and header for the owning list and raises OnDoubleClicked
 * on a double click so the list can act on that file.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintEntry : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private TextMeshProUGUI blueprintNameText;
		[SerializeField] private TextMeshProUGUI manufacturerNameText;
		[SerializeField] private TextMeshProUGUI approximateCostText;
		[SerializeField] private TextMeshProUGUI descriptionText;
		[SerializeField] private TextMeshProUGUI fileNameText;
		[SerializeField] private TextMeshProUGUI fileDateText;

		public Toggle toggle { get; private set; }
		public string filePath { get; private set; }
		public BlueprintHeader header { get; private set; }

		public delegate void OnDoubleClickedHandler();

		public event OnDoubleClickedHandler OnDoubleClicked;

		private void Awake()
		{
			toggle = GetComponent<Toggle>();
		}

		/// <summary>
		/// Must be called before the path, header or shown text are used; toggle is set earlier, in
		/// Awake.
		/// </summary>
		public void Initialize(string filePath, BlueprintFile file)
		{
			this.filePath = filePath;
			header = file.blueprintHeader;
			blueprintNameText.text = header.name;
			approximateCostText.text = "~" + TextUtility.formatMoney(header.approximateCost);
			fileNameText.text = System.IO.Path.GetFileName(filePath);
			// header.date is read as DateTime ticks and formatted with the current culture.
			fileDateText.text = new DateTime(header.date).ToString();
			descriptionText.text = file.getDescription();
			// With no manufacturer the label is hidden rather than left blank.
			if (string.IsNullOrEmpty(header.manufacturerName))
			{
				manufacturerNameText.gameObject.SetActive(false);
			}
			else
			{
				manufacturerNameText.text = header.manufacturerName;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Only exactly two clicks fire; a third click in the same burst has a count of 3 and
			// is ignored.
			if (eventData.clickCount == 2)
			{
				if (OnDoubleClicked != null)
					OnDoubleClicked();
			}
		}
	}
}
