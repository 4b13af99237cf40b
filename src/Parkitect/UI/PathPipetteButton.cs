namespace Parkitect.UI
{
    /// <summary>
    /// Pipette that adds a clicked path to the effect settings, minimizing the editor while the
    /// user picks.
    /// </summary>
    public class PathPipetteButton : AbstractPipetteButton<PathPipetteTool>
    {
        private EffectEditorWindow effectEditorWindow;
        private EffectSettingsTabPanel effectSettingsTabPanel;

        protected override void onObjectSelected(BuildableObject buildableObject)
        {
            // The cast relies on PathPipetteTool reporting only paths.
            effectSettingsTabPanel.onAddPath((Path)buildableObject);
        }

        protected override void Start()
        {
            base.Start();
            // Found with includeInactive true, since the editor may be inactive at Start.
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
