/*
 * Draws one blueprint row in the builder list with its name, approximate cost and preview image.
 * The building panel calls setActive and updateApproximateCost on each view update, and the
 * tooltip built on demand carries the reason a row is disabled. The preview image loaded in
 * setObject is unloaded when the row is destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintBuilderEntry : UIListPanelEntry<BlueprintFile>
	{
		[SerializeField] private TextMeshProUGUI nameText;
		[SerializeField] private TextMeshProUGUI priceText;
		[SerializeField] private RawImage blueprintIcon;
		[SerializeField] public CanvasGroup canvasGroup;

		/// <summary>
		/// Set by setActive and appended to the tooltip; null or empty adds nothing.
		/// </summary>
		private string disableReason;

		public Button button { get; private set; }

		/// <summary>
		/// Which cost variant the price label shows now; null means none yet, so the next update
		/// always redraws.
		/// </summary>
		private bool? costWithDecoUpdated;


		protected virtual void Awake()
		{
			button = GetComponent<Button>();
		}

		public override void setObject(BlueprintFile listObject)
		{
			base.setObject(listObject);
			
			// Clears the cached variant so the label is redrawn for the new blueprint even if the
			// deco flag is unchanged.
			costWithDecoUpdated = null;
			
			nameText.text = getObject().blueprintHeader.name;
			updateApproximateCost(true);
			blueprintIcon.texture = getObject().getPreviewImage();
		}

		public void updateApproximateCost(bool withDeco)
		{
			if (!costWithDecoUpdated.HasValue || costWithDecoUpdated.Value != withDeco)
			{
				float approximateCost = getObject().blueprintHeader.approximateCost;

				// A stored cost without deco of 0 counts as absent, so the full cost is shown
				// instead.
				if (withDeco == false && getObject().blueprintHeader.approximateCostWithoutDeco != 0)
				{
					approximateCost = getObject().blueprintHeader.approximateCostWithoutDeco;
				}
				
				priceText.text = "~" + TextUtility.formatMoney(approximateCost);
			}
			
			costWithDecoUpdated = withDeco;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (getObject() != null)
			{
				getObject().unloadPreviewImage();
			}
		}

		public void setActive(bool active, string disableReason = null)
		{
			button.interactable = active;
			// Disabled rows are dimmed to 80% opacity rather than hidden.
			canvasGroup.alpha = active ? 1f : 0.8f;
			this.disableReason = disableReason;
		}

		private Transform instantiateTooltip()
		{
			// Passed to the tooltip controller as a factory, so the tooltip is only built when it
			// is about to be shown.
			var tooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.blueprintInfoTooltipGO);
			tooltip.setBlueprintFile(getObject());
			if (!string.IsNullOrEmpty(disableReason))
			{
				tooltip.addText(disableReason);
			}

			return tooltip.transform;
		}

		public void triggerTooltipComplex()
		{
			UITooltipController.Instance.showTooltip(instantiateTooltip);
		}
	}
}
