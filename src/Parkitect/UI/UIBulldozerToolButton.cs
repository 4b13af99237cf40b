/*
 * A menu button that, while selected, owns a BulldozerTool, registers it with GameController as
 * the active mouse tool and ticks it each frame. It also fades a selection-mode panel in and out.
 * onSelected creates a fresh tool and applies the bulldozer mode saved in Settings. The two mode
 * setters write the choice back to Settings and register the tool if it is not active yet. When
 * the tool reports it was disabled, the button deselects itself, which removes the tool and fades
 * the panel out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UIBulldozerToolButton : UIMenuButton
	{
		[SerializeField]
		private CanvasGroup selectionModePanelCanvasGroup;
		[SerializeField]
		private Toggle bulldozeToggle;
		[SerializeField]
		private Toggle individualSelectionToggle;
		[SerializeField]
		private Toggle boxSelectionToggle;

		private Coroutine fadeSelectionModePanelCoroutine;
		private BulldozerTool bulldozerTool;
		private IMouseToolTicked activeTool;

		#region Methods

		private void Update()
		{
			// Ticks only while this button is selected and GameController still treats this tool
			// as the active mouse tool.
			if(isSelected() && GameController.Instance.isActiveMouseTool(activeTool)) {
				activeTool.tick();
			}
		}

		protected override void onSelected()
		{
			selectionModePanelCanvasGroup.gameObject.SetActive(true);

			if(fadeSelectionModePanelCoroutine != null)
				this.StopCoroutine(fadeSelectionModePanelCoroutine);

			// Any running fade is stopped first, so a fade-in and a fade-out never write alpha at
			// the same time.
			fadeSelectionModePanelCoroutine = this.StartCoroutine(animateFadeSelectionModePanel(1f));

			bulldozerTool = new BulldozerTool();
			bulldozerTool.attachedToRectTransform = selectionModePanelCanvasGroup.transform as RectTransform;
			bulldozerTool.OnDisabled += onMouseToolDisabled;

			if(Settings.Instance.bulldozerMode == Settings.BulldozerMode.BOX_SELECTION) {
				boxSelectionToggle.isOn = true;
				setSelectionModeRectangle();
			} else {
				individualSelectionToggle.isOn = true;
				setSelectionModeIndividual();
			}
		}

		private void onMouseToolDisabled()
		{
			setSelected(false);
		}

		protected override void onDeselected()
		{
			bulldozerTool = null;

			GameController.Instance.removeMouseTool(activeTool);
			activeTool = null;

			if(fadeSelectionModePanelCoroutine != null)
				this.StopCoroutine(fadeSelectionModePanelCoroutine);

			fadeSelectionModePanelCoroutine = this.StartCoroutine(animateFadeSelectionModePanel(0f));
		}

		private IEnumerator animateFadeSelectionModePanel(float targetAlpha)
		{
			float t = 0;
			while (t < 1) {
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3f);
				// Eases from 1 - target to target, so a fade always starts from the far end rather
				// than the current alpha. t grows by 3 per unscaled second, so a fade takes about
				// a third of a second regardless of time scale.
				selectionModePanelCanvasGroup.alpha = Mathfx.Hermite(Mathf.Abs(1f - targetAlpha), targetAlpha, t);
				yield return null;
			}

			// The panel is deactivated only after a fade-out completes.
			if (targetAlpha == 0f) {
				selectionModePanelCanvasGroup.gameObject.SetActive(false);
			}
		}

		public void setSelectionModeRectangle()
		{
			Settings.Instance.bulldozerMode = Settings.BulldozerMode.BOX_SELECTION;

			// Requires bulldozerTool, so this works only after onSelected has created it.
			bulldozerTool.setMode(ObjectSelectionTool.Mode.SELECTION_BOX);

			// If the tool is already active, only its mode changes. Otherwise the previous tool is
			// removed before this one is enabled.
			if(activeTool != bulldozerTool) {
				GameController.Instance.removeMouseTool(activeTool);
				activeTool = bulldozerTool;
				GameController.Instance.enableMouseTool(bulldozerTool);
			}
		}

		public void setSelectionModeIndividual()
		{
			Settings.Instance.bulldozerMode = Settings.BulldozerMode.INDIVIDUAL_SELECTION;

			bulldozerTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);

			if(activeTool != bulldozerTool) {
				GameController.Instance.removeMouseTool(activeTool);
				activeTool = bulldozerTool;
				GameController.Instance.enableMouseTool(bulldozerTool);
			}
		}

		public void setBulldozeMode()
		{
		}

		#endregion Methods
	}
}
