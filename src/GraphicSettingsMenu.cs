/*
 * Draws two toggles that switch image-effect components on the main camera on and off; each
 * component is looked up by its type name.
 */
using UnityEngine;

public class GraphicSettingsMenu :  DebugWindow
{
    protected override void drawUI()
    {
        MonoBehaviour tiltShift = (MonoBehaviour) Camera.main.gameObject.GetComponent("TiltShiftHdr");
        tiltShift.enabled = GUILayout.Toggle(tiltShift.enabled, "Tilt Shift");

        MonoBehaviour ssao = (MonoBehaviour) Camera.main.gameObject.GetComponent("SSAOPro");
        ssao.enabled = GUILayout.Toggle(ssao.enabled, "SSAO");
    }

    public override string getName()
    {
        return "Graphic Settings";
    }
}
