/*
 * Button that opens a SizeChangerWindow, seeded with minSize, maxSize and size, when its toggle
 * turns on. It keeps the label, the window and the OnSizeChanged subscribers in step as the value
 * changes. Values come in through setCustomSize. Closing the window clears the reference and turns
 * off every toggle in the button's group.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UISizeChangerButton : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI currentSizeText;
		
		public float size;
		public float minSize;
		public float maxSize;

		public delegate void OnSizeChangedHandler(float newSize);

		public event OnSizeChangedHandler OnSizeChanged;

		private SizeChangerWindow sizeChangerWindow;
		
		void Awake()
		{
			this.GetComponent<Toggle>().onValueChanged.AddListener(selected =>
			{
				// Any currently open SizeChangerWindow is closed on every toggle change, on or
				// off, before a new one may be launched.
				UIItemEntrySettingsWindowSingleton<SizeChangerWindow>.closeOpenInstance();
				
				if (selected)
				{
					this.sizeChangerWindow = SizeChangerWindow.launch(this.minSize, this.maxSize, this.size);
					
					this.sizeChangerWindow.onClose += onSizeChangerClosed;
					
					Vector3 position = this.transform.position;
					position.x += this.GetComponent<RectTransform>().sizeDelta.x/2f;
					this.sizeChangerWindow.transform.position = this.transform.position;

					this.sizeChangerWindow.onSizeChanged += setCustomSize;
				}
			});
		}

		public void closeWindow()
		{
			if (this.sizeChangerWindow != null)
				this.sizeChangerWindow.close();
		}

		private void OnDisable()
		{
			if (this.sizeChangerWindow != null)
			{
				this.sizeChangerWindow.onClose -= onSizeChangerClosed;
				this.sizeChangerWindow.onSizeChanged -= setCustomSize;
			}
		}

		/// <summary>
		/// Drops every subscriber to OnSizeChanged at once.
		/// </summary>
		public void resetOnSizeChanged()
		{
			this.OnSizeChanged = null;
		}

		public void setCustomSize(float size, float minSize, float maxSize)
		{
			this.minSize = minSize;
			this.maxSize = maxSize;
			
			this.setCustomSize(size);
		}

		public void setCustomSize(float size)
		{
			// An unchanged size returns here, so the label, window and subscribers are only
			// touched on a real change; the three-argument overload still stores the new limits
			// first.
			if (this.size == size)
				return;

			this.size = size;
			this.currentSizeText.text = TextUtility.formatNumber(size);

			if (this.sizeChangerWindow != null)
				this.sizeChangerWindow.setCurrentValue(size);

			if (this.OnSizeChanged != null)
				this.OnSizeChanged(size);
		}

		private void onSizeChangerClosed()
		{
		    this.sizeChangerWindow = null;

		    // The current active state is saved and restored around the group call, so the button
		    // ends up as active or inactive as it was before.
		    bool isActiveInHierarchy = this.gameObject.activeSelf;
		    
		    this.gameObject.SetActive(true);
		    // suppressNotifications turns the toggles off without firing onValueChanged, so the
		    // Awake listener does not run again for this close.
		    this.GetComponent<Toggle>().group?.SetAllTogglesOff(suppressNotifications: true);
		    this.gameObject.SetActive(isActiveInHierarchy);
		}
	}
}
