/*
 * Displays another player's held build item as a tinted ghost at that player's cursor. The
 * constructor and the setters only store the prefab name, size, colours and text. The instance is
 * created the first time the cursor becomes visible, and the stored values are applied to it then.
 * That same call records one command buffer that redraws every renderer in the cursor's colour,
 * and parents the instance to the cursor so it moves with it. onDetach destroys the instance and
 * removes the buffer.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering;

internal class MultiplayerCursorAttachmentBuilder : MultiplayerCursorAttachment {
    private string prefabReferenceName;

    private CommandBuffer commandBuffer;

    private BuildableObject buildableObjectInstance;

    private float size;
    private string text;
    private Color[] colors;

    public MultiplayerCursorAttachmentBuilder(string prefabReferenceName, float size, Color[] colors, string text) {
        this.prefabReferenceName = prefabReferenceName;
        this.size = size;
        this.colors = colors;
        this.text = text;
    }

    /// <summary>
    /// Setters may run before the instance exists; the apply methods then do nothing and
    /// onFirstBecameVisible applies the stored values.
    /// </summary>
    public void setSize(float size) {
        this.size = size;
        applySize();

        if (buildableObjectInstance != null) {
            // Each call multiplies the scale again, so repeated size changes compound the 0.1
            // percent growth.
            buildableObjectInstance.transform.localScale *= 1.001f; //trigger bounding box update 
        }
    }

    public void setColors(Color[] colors) {
        this.colors = colors;
        applyColors();
    }

    public void setText(string text) {
        this.text = text;
        applyText();
    }

    private void applySize() {
        buildableObjectInstance?.GetComponent<CustomSize>()?.setValue(size);
        buildableObjectInstance?.GetComponent<CustomParticleSystemSettings>()?.setValue(size);
    }

    private void applyColors() {
        buildableObjectInstance?.GetComponent<CustomColors>()?.setColors(colors, false);
    }

    private void applyText() {
        if (buildableObjectInstance != null &&
            buildableObjectInstance.TryGetComponent(out LayeredText layeredText)) {
            layeredText.text = text;
        }
    }

    public override void onFirstBecameVisible(MultiplayerCursor cursor) {
        buildableObjectInstance =
            ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<BuildableObject>(prefabReferenceName);
        // Flags the instance as a preview that is not saved and cannot be refunded, so it never
        // counts as a real park object.
        buildableObjectInstance.isPreview = true;
        buildableObjectInstance.isMultiplayerPreview = true;
        buildableObjectInstance.dontSerialize = true;
        buildableObjectInstance.canBeRefunded = false;

        buildableObjectInstance.Initialize();

        // A size of 1 is treated as the prefab default, so no size is applied.
        if (size != 1f) {
            applySize();
        }

        if (text != null) {
            applyText();
        }

        buildableObjectInstance.transform.localScale *=
            1.001f; //trigger bounding box update (scaled because before it was off)

        if (colors != null) {
            applyColors();
        }

        // Notifies the object that it has been rendered as a preview.
        if (buildableObjectInstance.TryGetComponent(out IOnPreviewRendered onPreviewRendered)) onPreviewRendered.onPreviewRendered();

        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Multiplayer Cursor Object Ghost";
        Camera.main.AddCommandBuffer(CameraEvent.AfterSkybox, commandBuffer);

        var mainTexturePropertyID = Shader.PropertyToID("_MainTex");
        var colorPropertyID = Shader.PropertyToID("_Color");

        // The draws are recorded only once, so the tint is the cursor colour at this moment, and
        // renderers added to the object later are not ghosted.
        foreach (Renderer renderer in buildableObjectInstance.GetComponentsInChildren<Renderer>()) {
            if (renderer.gameObject.layer == 1) continue;
            if (renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer) continue;

            Material[] renderMaterials = renderer.sharedMaterials; //use shared materials to prevent material copies
            for (int i = 0; i < renderMaterials.Length; i++) {
                Texture texture = null;
                if (renderMaterials[i].HasProperty(mainTexturePropertyID)) {
                    texture = renderMaterials[i].GetTexture(mainTexturePropertyID);
                }

                commandBuffer.SetGlobalTexture(mainTexturePropertyID, texture);
                commandBuffer.SetGlobalColor(colorPropertyID, cursor.color);
                commandBuffer.DrawRenderer(renderer, ScriptableSingleton<AssetManager>.Instance
                    .multiplayerCursorObjectGhostMaterial, i);
            }
        }

        // Zero local position and rotation pin the object to the cursor's world object, so it
        // follows the cursor with no extra update.
        buildableObjectInstance.transform.parent = cursor.worldObject.transform;
        buildableObjectInstance.transform.localPosition = Vector3.zero;
        buildableObjectInstance.transform.localRotation = Quaternion.identity;
    }

    public override void onDetach(MultiplayerCursor cursor) {
        if (buildableObjectInstance != null) {
            Object.Destroy(buildableObjectInstance.gameObject);
        }

        if (commandBuffer != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, commandBuffer);
        }
    }
}
