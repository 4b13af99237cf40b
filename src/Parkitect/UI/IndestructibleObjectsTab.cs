/*
 * Lets the scenario editor mark park objects as indestructible by selecting them with an
 * ObjectSelectionTool. Selecting an object tints it and everything belonging to it with an
 * instanced material and sets isMarkedIndestructible; deselecting strips the tint and clears the
 * flag. The changeObjects flag tells a user deselection apart from the tab closing. OnDisable and
 * OnDestroy clear it before deselectAll, so closing only removes the highlight and leaves the
 * marks on the objects. OnEnable rebuilds the selection from the objects already marked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI {
public class IndestructibleObjectsTab : UIBehaviour {
    ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();
    private bool changeObjects = true;

    public Material indestructibleObjectMaterial;

    public Toggle individualSelectionToggle;
    public Toggle rectangleSelectionToggle;

    private Material indestructibleObjectMaterialInstance;

    protected override void Awake() {
        base.Awake();
        
        // A copy owned by this tab, hidden and not saved, and destroyed in OnDestroy.
        indestructibleObjectMaterialInstance = Instantiate(indestructibleObjectMaterial);
        indestructibleObjectMaterialInstance.hideFlags = HideFlags.HideAndDontSave;

        objectSelectionTool.objectFilter = isValidBuildableObject;
        objectSelectionTool.OnAddedSelectedObject += onAddedSelectedObject;
        objectSelectionTool.OnRemovedSelectedObject += onRemovedSelectedObject;
        objectSelectionTool.OnRemoved += onObjectSelectionToolDisabled;
        // Removing the tool leaves the selection alone; only the toggles are reset, through
        // OnRemoved.
        objectSelectionTool.deselectOnRemove = false;
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        Destroy(indestructibleObjectMaterialInstance);
        
        changeObjects = false;
        objectSelectionTool.deselectAll();
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Set before reselecting so that later user deselections clear the mark again.
        changeObjects = true;

        foreach (var serializedObject in GameController.Instance.getSerializedObjects()) {
            BuildableObject buildableObject = serializedObject as BuildableObject;
            if (buildableObject == null)
                continue;

            if (buildableObject.isMarkedIndestructible) {
                objectSelectionTool.addSelectedObject(buildableObject);
            }
        }
    }

    protected override void OnDisable() {
        base.OnDisable();

        // Skipped while the game quits, so no deselection or tool removal runs during shutdown.
        if (GameController.Instance.isQuittingGame)
            return;

        changeObjects = false;

        objectSelectionTool.deselectAll();
        GameController.Instance.removeMouseTool(objectSelectionTool);
    }

    private bool isValidBuildableObject(SerializedMonoBehaviour selectedObject) {
        return selectedObject != null && (selectedObject as BuildableObject) != null;
    }

    void onAddedSelectedObject(SerializedMonoBehaviour selectedObject) {
        if (!isValidBuildableObject(selectedObject))
            return;

        System.Collections.Generic.List<SerializedMonoBehaviour> bindedObjects = new System.Collections.Generic.List<SerializedMonoBehaviour>();
        // The tint and the flag go on each object retrieved as belonging to the selected one, not
        // only on the selected object.
        selectedObject.retrieveObjectsBelongingToThis(bindedObjects);

        foreach (SerializedMonoBehaviour serializedMonoBehaviour in bindedObjects) {
            // The tag string must match the one in onRemovedSelectedObject so that the same
            // material manager is removed.
            Utility.attachMaterialManagerByObject(serializedMonoBehaviour, "IndestructibleObjectsSelectedObject", indestructibleObjectMaterialInstance, null);

            if (serializedMonoBehaviour as BuildableObject != null)
                (serializedMonoBehaviour as BuildableObject).isMarkedIndestructible = true;
        }
    }

    void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject) {
        if(selectedObject == null)
            return;

        System.Collections.Generic.List<SerializedMonoBehaviour> bindedObjects = new System.Collections.Generic.List<SerializedMonoBehaviour>();
        selectedObject.retrieveObjectsBelongingToThis(bindedObjects);

        foreach (SerializedMonoBehaviour serializedMonoBehaviour in bindedObjects) {

            Utility.destroyMaterialManagerByObject(serializedMonoBehaviour, "IndestructibleObjectsSelectedObject");

            // While changeObjects is false the tint is removed but the mark stays.
            if (changeObjects && serializedMonoBehaviour as BuildableObject != null)
                (serializedMonoBehaviour as BuildableObject).isMarkedIndestructible = false;
        }
    }

    protected void Update() {
        // The tool ticks only while it is the active mouse tool.
        if (!GameController.Instance.isActiveMouseTool(objectSelectionTool))
            return;

        objectSelectionTool.tick();
    }

    public void onChangeIndividualSelection(bool enabled) {
        // Both handlers ignore their argument and read both toggles.
        changeSelectionTool();
    }

    public void onChangeRectangleSelection(bool enabled) {
        changeSelectionTool();
    }

    void changeSelectionTool() {
        // Individual selection wins if both toggles are on; with neither on, the tool is removed.
        if (individualSelectionToggle.isOn) {
            objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);
            GameController.Instance.enableMouseTool(objectSelectionTool);
        } else if (rectangleSelectionToggle.isOn) {
            objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_BOX);
            GameController.Instance.enableMouseTool(objectSelectionTool);
        } else {
            GameController.Instance.removeMouseTool(objectSelectionTool);
        }
    }

    void onObjectSelectionToolDisabled() {
        individualSelectionToggle.isOn = false;
        rectangleSelectionToggle.isOn = false;
    }
}
}
