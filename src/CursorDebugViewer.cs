using UnityEngine;

/// <summary>
/// Shows debug information.
/// </summary>
public class CursorDebugViewer : MonoBehaviour
{
    /// <summary>
    /// Remember last mouse down coordinate for debugging.
    /// </summary>
    Vector3 mouseDown;

    private void OnGUI()
    {
        // Everything below, including recording the mouse-down point, runs only while this flag is
        // set. The second check of the same flag always passes.
        if (!Global.DRAW_COORDS_AT_MOUSE) return;

        var labelStyle = new GUIStyle(GUI.skin.textField);
        labelStyle.normal.textColor = Color.white;
        labelStyle.fontSize = 10;

        //draw debug info at mouse pos
        if (Global.DRAW_COORDS_AT_MOUSE) {
            RaycastHit terrainHit;
            // Raycast against layers 9 and 12. The mouse-down raycast further down uses layer 12
            // only.
            int terrainLayerMask = 1 << 9 | 1 << 12;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out terrainHit, float.PositiveInfinity, terrainLayerMask)) {
                Vector3 point = terrainHit.point;

                string coordinateText = point.ToString("F2");
                coordinateText += "\nTerrain: " + (int)point.x + ":" +
                                  MathUtility.roundToTileY(point.y) + ":" + (int)point.z;

                //display terrain info
                coordinateText += retrieveLandPatchDebugInfo(point);

                //display object/whatever information
                coordinateText += retrieveObjectDebugInfo();

                //display mouse down coordinate
                coordinateText += "\n\nLast MouseDown\n" + mouseDown.ToString("F2") + "\nTerrain: " + (int)mouseDown.x + ":" +
                                  MathUtility.roundToTileY(mouseDown.y) + ":" + (int)mouseDown.z;

                coordinateText += "\n\nScreen Position\n" + Input.mousePosition.x + ":" + Input.mousePosition.y;

                var peopleInBin = GameController.Instance.park.getPersonsFromBin((int) point.x, (int) point.z);
                if (peopleInBin.Count > 0)
                    coordinateText += "\n\nPeople: " + string.Join(", ", peopleInBin);

                var textContentRect = GUILayoutUtility.GetRect(new GUIContent(coordinateText), labelStyle);
                textContentRect.x = Input.mousePosition.x + 15;
                // GUI coordinates have y growing downward, while mouse coordinates grow upward, so
                // the mouse y is flipped. The label is offset 15 pixels from the cursor.
                textContentRect.y = Screen.height - Input.mousePosition.y + 15;

                // The label is shifted back so it stays on screen at the bottom and right edges.
                if (textContentRect.y + textContentRect.height > Screen.height) {
                    textContentRect.y -= (textContentRect.y + textContentRect.height - Screen.height);
                }

                if (textContentRect.x + textContentRect.width > Screen.width) {
                    textContentRect.x -= (textContentRect.x + textContentRect.width - Screen.width);
                }

                GUI.Label(textContentRect, coordinateText, labelStyle);
            }
        }

        RaycastHit rayCastHit;
        //remind mouse down coordinate
        
        if (Input.GetMouseButtonDown(0) &&
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out rayCastHit, float.PositiveInfinity, 1 << 12)) {
            mouseDown = rayCastHit.point;
        }
    }

    /// <summary>
    /// Just shows information from the <see cref="LandPatch" /> instance below the mouse cursor.
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    private string retrieveLandPatchDebugInfo(Vector3 point)
    {
        LandPatch hitPatch = GameController.Instance.park.getTerrain((int) point.x, (int) point.z);

        if (hitPatch == null) {
            return "";
        }

        return "\nWaterBody: " + (hitPatch.WaterBody == null ? "none" : hitPatch.WaterBody.GetHashCode().ToString()) +
               "\nWater height: " + hitPatch.WaterHeight +
               "\nSolid cover height: " + GameController.Instance.park.visibilityGrid.getSolidCoverHeight((int)point.x, (int)point.z);
    }


    /// <summary>
    /// Tries to resolve the Object below the mouse cursor into an object implementing <see cref="IExtractDebugInfo" />.
    /// </summary>
    private string retrieveObjectDebugInfo()
    {
        string result = "";

        var hitObject = Utility.getObjectBelowMouse<SerializedMonoBehaviour>(0);

        //Object Below Mouse might be a block part without the block component...try to get block
        if (hitObject.hitSomething && !(hitObject.hitObject is IExtractDebugInfo)) {         
            // Falls back to looking up a block at the hit position. If nothing is found there, the
            // hit is treated as a miss.
            hitObject.hitObject = GameController.Instance.park.blockData.getBlock(hitObject.hitPosition);
            hitObject.hitSomething = hitObject.hitObject != null;
        }

        if (hitObject.hitSomething && hitObject.hitObject is IExtractDebugInfo) {
            // first line: type of block
            result += "\n\n" + (hitObject.hitObject as SerializedMonoBehaviour) + "\n";
            
            // rest of lines: specific debug info about the block
            result += (hitObject.hitObject as IExtractDebugInfo).getDebugInfo();
        }

        return result;
    }
}
