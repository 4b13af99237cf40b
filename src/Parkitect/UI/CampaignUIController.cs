/*
 * Holds the campaign UI and keeps at most one scenario-marker tooltip open at a time. It marks the
 * selected marker as clicked, and it registers with EscapeHierarchy so that Escape hides the
 * tooltip. The `locked` flag freezes both showing and hiding.
 */
using System;
using UnityEngine;

namespace Parkitect.UI
{
	public class CampaignUIController : MonoBehaviour
	{
		public static CampaignUIController Instance
		{
			get
			{
				return CampaignUIController.__instance;
			}
		}

		/// <summary>
		/// The static instance is whichever controller woke last, and OnDestroy clears it.
		/// </summary>
		private void Awake()
		{
			CampaignUIController.__instance = this;
			this.rectTransform = base.GetComponent<RectTransform>();
		}

		private void OnDestroy()
		{
			EscapeHierarchy.Instance.remove(new EscapeHierarchy.OnEscapeHandler(this.hideScenarioMarkerTooltip));
			CampaignUIController.__instance = null;
		}

		public void hideScenarioMarkerTooltip()
		{
			this.showScenarioMarkerTooltip(null);
		}

		/// <summary>
		/// Passing null hides the tooltip and removes the Escape handler. Passing the marker
		/// already shown does nothing. Otherwise the old tooltip is killed and the previous marker
		/// is unclicked before the new one is set up.
		/// </summary>
		public void showScenarioMarkerTooltip(ScenarioMarker scenarioMarker)
		{
			// While locked, every call returns here, including the one Escape triggers, so the
			// tooltip and selection stay as they are.
			if (this.locked)
			{
				return;
			}
			if (this.tooltip != null)
			{
				if (this.tooltip.scenarioMarker == scenarioMarker)
				{
					return;
				}
				this.tooltip.kill();
				this.tooltip = null;
			}
			if (this.selectedScenarioMarker != null)
			{
				this.selectedScenarioMarker.setClickedState(false);
			}
			this.selectedScenarioMarker = scenarioMarker;
			if (scenarioMarker != null)
			{
				scenarioMarker.setClickedState(true);
				this.tooltip = UnityEngine.Object.Instantiate<ScenarioMarkerTooltip>(ScriptableSingleton<UIAssetManager>.Instance.scenarioMarkerTooltipGO);
				// Passing false keeps the prefab's local layout under the controller's rect
				// instead of its world position.
				this.tooltip.transform.SetParent(CampaignUIController.Instance.rectTransform, false);
				this.tooltip.setScenarioMarker(scenarioMarker);
				this.tooltip.show();
				EscapeHierarchy.Instance.push(new EscapeHierarchy.OnEscapeHandler(this.hideScenarioMarkerTooltip));
				return;
			}
			EscapeHierarchy.Instance.remove(new EscapeHierarchy.OnEscapeHandler(this.hideScenarioMarkerTooltip));
		}

		public RectTransform rectTransform { get; private set; }

		public ScenarioMarker selectedScenarioMarker { get; private set; }

		private static CampaignUIController __instance;

		private ScenarioMarkerTooltip tooltip;

		[NonSerialized]
		public bool locked;
	}
}
