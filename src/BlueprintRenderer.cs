/*
 * Renders a top-down orthographic view of one object into a temporary render texture, then runs it
 * through a blueprint material and two dilate passes. Quads built here share
 * blueprintQuadMaterial, so they show that texture. Assigning blueprintObject sizes and places the
 * camera and allocates the texture. After that, each Update renders again, and the camera
 * callbacks move the object's whole hierarchy onto layer 19 only for the length of that render. A
 * Camera is expected on the same GameObject, and blueprintObject must be assigned before the first
 * Update, because updateBlueprint and OnPreCull read it.
 */
using UnityEngine;

public class BlueprintRenderer : MonoBehaviour {
    public Material blueprintMaterial;
    public Material blueprintDilateMaterial;
    public Material blueprintQuadMaterial;
    public Material replacementMaterial;
    
    private Camera blueprintCamera;
    private GameObject __blueprintObject;
    private int originalLayer;
    /// <summary>
    /// Filled in OnPreCull and read back in OnPostRender, index by index, so each child gets its
    /// own layer back rather than one shared value.
    /// </summary>
    private Transform[] layerTransforms;
    private int[] originalLayers;
    private Bounds objectBounds;
    private RenderTexture renderTexture;

    public GameObject blueprintObject {
        get {
            return __blueprintObject;
        }
        set {
            __blueprintObject = value;
            this.objectBounds = __blueprintObject.GetRecursiveBounds();

            // The view is a square that covers the larger horizontal extent, and the orthographic
            // size is half that side. For example, bounds of 6 by 10 on x and z give a side of 10
            // and an orthographicSize of 5.
            float sizeOfSquareBoundingBox = Mathf.Max(objectBounds.size.x, objectBounds.size.z);

            this.blueprintCamera.orthographicSize = sizeOfSquareBoundingBox / 2;

            // Reassigning the object frees the previous temporary texture before a new one of a
            // different size is taken.
            if(this.renderTexture != null)
                RenderTexture.ReleaseTemporary(this.renderTexture);
            // About 75 pixels per unit of side, capped at 1024. For example, a side of 8 gives
            // 8/4*300 = 600, and a side of 20 gives 1500, which is clamped to 1024.
            int resolution = Mathf.Min(1024, (int)(sizeOfSquareBoundingBox/4*300));
            this.renderTexture = RenderTexture.GetTemporary(resolution, resolution, 24);
            this.renderTexture.name = "BlueprintRenderer";


            this.blueprintQuadMaterial.SetTexture("_MainTex", this.renderTexture);
            // The camera sits 5 units above the top of the bounds, looks straight down, and uses
            // the object's forward as screen-up. Parenting it to the object makes it follow later
            // moves.
            this.blueprintCamera.transform.position = objectBounds.center + blueprintObject.transform.up*(objectBounds.size.y/2 +5);
            this.blueprintCamera.transform.rotation = Quaternion.LookRotation(Vector3.down, blueprintObject.transform.forward);
            this.blueprintCamera.transform.parent = blueprintObject.transform;
            this.blueprintCamera.targetTexture = this.renderTexture;
            // From the camera down to the bottom of the bounds is height/2 + 5 + height/2 = height
            // + 5, so the far plane reaches exactly the object's base. For example, a height of 4
            // gives a far plane of 9.
            this.blueprintCamera.farClipPlane = objectBounds.size.y + 5;

            if(__blueprintObject.GetComponent<FlatRide>() != null)
                this.blueprintCamera.farClipPlane -= 0.3f;     // Magic Number (gamestatus coaster is contained from -0.3, so to avoid overlapps we exclude it)
        }
    }
    void Awake() {
        blueprintCamera = this.GetComponent<Camera>();
        // An empty tag makes every object this camera draws use the replacement shader.
        blueprintCamera.SetReplacementShader(this.replacementMaterial.shader, "");
        blueprintCamera.depthTextureMode = DepthTextureMode.Depth;
    }

    void OnPreCull() {
        this.originalLayer = this.blueprintObject.layer;
        // Passing true includes inactive children, so their layers are saved and restored as well.
        this.layerTransforms = this.blueprintObject.GetComponentsInChildren<Transform>(true);
        this.originalLayers = new int[this.layerTransforms.Length];
        for(int i = 0; i < this.layerTransforms.Length; i++)
            this.originalLayers[i] = this.layerTransforms[i].gameObject.layer;
        this.blueprintObject.SetLayerRecursively(19);
    }
    void OnPostRender() {
        // This first restores the root. The loop then gives each saved transform its own earlier
        // layer, and skips any child destroyed during the frame.
        this.blueprintObject.SetLayerRecursively(this.originalLayer);
        for(int i = 0; i < this.layerTransforms.Length; i++)
            if(this.layerTransforms[i] != null)
                this.layerTransforms[i].gameObject.layer = this.originalLayers[i];
    }
    void Update() {
        this.updateBlueprint();
    }
    void OnDestroy() {
        RenderTexture.ReleaseTemporary(this.renderTexture);
    }

    private void updateBlueprint() {
        // Renders on demand into renderTexture. Each temporary texture copies its size, depth and
        // format so that blits between them match.
        this.blueprintCamera.Render();

        RenderTexture renderTexture2 = RenderTexture.GetTemporary(this.renderTexture.width, this.renderTexture.height, this.renderTexture.depth, this.renderTexture.format);
        Graphics.Blit(this.renderTexture, renderTexture2, blueprintMaterial);
        // The first pair of blits applies the blueprint material and then one dilate pass, and the
        // result ends back in renderTexture.
        Graphics.Blit(renderTexture2, this.renderTexture, blueprintDilateMaterial);

        RenderTexture.ReleaseTemporary(renderTexture2);
        renderTexture2 = RenderTexture.GetTemporary(this.renderTexture.width, this.renderTexture.height, this.renderTexture.depth, this.renderTexture.format);

        // A second dilate pass goes through a fresh temporary, then is copied back unchanged, so
        // renderTexture ends up with two dilations.
        Graphics.Blit(this.renderTexture, renderTexture2, blueprintDilateMaterial);
        Graphics.Blit(renderTexture2, this.renderTexture);
        RenderTexture.ReleaseTemporary(renderTexture2);
    }

    /**
     * The returned object contains the blueprint rendering as a texture
     * This object has to be destroyed, if it is not needed anymore!
     */
    public GameObject getBlueprintQuadInstance() {
        // The quad is given the same square side as the camera view, so the texture maps onto it
        // at the object's footprint scale.
        float sizeOfSquareBoundingBox = Mathf.Max(objectBounds.size.x, objectBounds.size.z);

        GameObject newBlueprintQuad = new GameObject();

        MeshRenderer newRenderer = newBlueprintQuad.AddComponent<MeshRenderer>();
        newRenderer.material = this.blueprintQuadMaterial;
        newRenderer.sortingOrder = -3;

        MeshFilter newFilter = newBlueprintQuad.AddComponent<MeshFilter>();

        newFilter.mesh = Utility.BuildQuad(sizeOfSquareBoundingBox, sizeOfSquareBoundingBox);

        // Renders once right away, so the quad has content before the next Update.
        updateBlueprint();

        return newBlueprintQuad;
    }
}
