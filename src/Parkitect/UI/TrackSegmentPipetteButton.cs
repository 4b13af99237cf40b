/*
 * Pipette button that lets the user pick a track segment in the world and hands it, cast to
 * TrackSegment4, to the enclosing EffectSettingsTabPanel. The effect editor window is minimized
 * when selection starts and restored when it stops. Both references are looked up in Start after
 * the base setup.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class TrackSegmentPipetteButton : AbstractPipetteButton<TrackSegmentPipetteTool>
    {
        private EffectEditorWindow effectEditorWindow;
        private EffectSettingsTabPanel effectSettingsTabPanel;

        protected override void onObjectSelected(BuildableObject buildableObject)
        {
            effectSettingsTabPanel.onAssignTrackSegment((TrackSegment4) buildableObject);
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

            effectEditorWindow.windowFrame.unMinimize(false);
        }
    }
}
