/*
 * Pipette button in the effect editor that lets the player click a park object and assigns its
 * IEffect component to the timeline editor. The effect editor window is minimized during picking
 * and restored afterwards.
 */
namespace Parkitect.UI
{
    public class EffectObjectPipetteButton : AbstractPipetteButton<EffectObjectPipetteTool>
    {
        private EffectEditorWindow effectEditorWindow;
        private EffectTimelineEditor effectTimelineEditor;

        protected override void onObjectSelected(BuildableObject buildableObject)
        {
            // Unity's GetComponent returns null when the picked object has no IEffect component,
            // and that null is passed on unchanged.
            effectTimelineEditor.onAssignEffectObject(buildableObject.GetComponent<IEffect>());
        }

        protected override void Start()
        {
            base.Start();
            effectEditorWindow = parentWindow.GetComponentInChildren<EffectEditorWindow>(true);
            effectTimelineEditor = parentWindow.GetComponentInChildren<EffectTimelineEditor>(true);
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
