/*
 * Pipette button in the effect editor that lets the player click an attraction in the park and
 * passes it to the enclosing effect settings tab panel. The effect editor window is minimized
 * while picking and restored when picking stops.
 */
namespace Parkitect.UI
{
    public class AttractionPipetteButton : AbstractPipetteButton<AttractionPipetteTool>
    {
        private EffectEditorWindow effectEditorWindow;
        private EffectSettingsTabPanel effectSettingsTabPanel;

        protected override void onObjectSelected(BuildableObject buildableObject)
        {
            // The cast needs the pipette tool to report an Attraction; any other BuildableObject
            // throws InvalidCastException here.
            effectSettingsTabPanel.onAddAttraction((Attraction)buildableObject);
        }

        protected override void Start()
        {
            base.Start();
            effectEditorWindow = parentWindow.GetComponentInChildren<EffectEditorWindow>(true);
            effectSettingsTabPanel = GetComponentInParent<EffectSettingsTabPanel>();
        }

        protected override void onSelectionStart()
        {
            base.onSelectionStart();
            effectEditorWindow.windowFrame.minimize();
        }

        protected override void onSelectionStop(BuildableObject selectedObject)
        {
            base.onSelectionStop(selectedObject);
            effectEditorWindow.windowFrame.unMinimize();
        }
    }
}
