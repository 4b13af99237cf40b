/*
 * Tree decoration that can sway in the wind. On Awake it swaps its materials for copies that carry
 * its own sway strength. It stores its rotation at Initialize and returns that rotation when
 * saved. Preview renders turn swaying off through property blocks. TreeEntityMaterialManager is a
 * lazily created singleton that caches one material copy per pair of original material and
 * strength, so trees that share both use the same copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TreeEntity : Deco, IOnPreviewRendered {
    /// <summary>
    /// Read by the material manager; at the default value of 1 the original materials are kept.
    /// </summary>
    [SerializeField] [Tooltip("Wind sway effect multiplier")] [Range(0.25f, 1.5f)] [HideInInspector]
    private float windSwayStrength = 1f;

    private Quaternion serializedRotation;
    private CullingChangeListener cullingChangeListener;

    public float WindSwayStrength => this.windSwayStrength;


    protected override void Awake() {
        base.Awake();

        // Materials are only swapped while playing, so edit mode leaves the assets untouched.
        if (Application.isPlaying) {
            TreeEntityMaterialManager.Instance.applyWindSwayMaterials(this);
        }
    }

    public override void Initialize() {
        base.Initialize();

        // The rotation is captured once here; getRotationForSerialization returns this value
        // instead of the live transform, so later changes to the transform are not saved.
        this.serializedRotation = this.transform.rotation;
    }

    public void onPreviewRendered() {
        // Sets the shader flag on every child renderer through a property block, which changes
        // only these renderers and leaves the shared materials unchanged.
        int propertyID = Shader.PropertyToID("_WindSwayDisabled");
        var materialBlock = new MaterialPropertyBlock();

        foreach (var renderer in this.GetComponentsInChildren<MeshRenderer>()) {
            renderer.GetPropertyBlock(materialBlock);
            materialBlock.SetInt(propertyID, 1);
            renderer.SetPropertyBlock(materialBlock);
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // Skips unregistering from the culling listener while the game is shutting down or the
        // controller no longer exists.
        if (GameController.Instance == null || GameController.Instance.isQuittingGame) {
            return; // Prevent errors on quit
        }

        CullingGroupManager.Instance.treeCulling.removeCullingChangeListener(this.cullingChangeListener);
    }

    /// <summary>
    /// Grows the tree using GrowAnimator's default settings and sends a shockwave from its base.
    /// </summary>
    public override void startAnimateSpawn(Vector3 ghostVelocity) {
        base.gameObject.AddComponent<GrowAnimator>();

        ShockwaveController.Instance.addShockwave(this.transform.position, 0.2f, true);
    }

    /// <summary>
    /// Returns the rotation captured on initialization.
    /// </summary>
    /// <returns>Rotation</returns>
    public override Quaternion getRotationForSerialization() {
        return this.serializedRotation;
    }
}

/// <summary>
/// Created on first access and kept for the rest of the session, together with all the materials it
/// has cached.
/// </summary>
public class TreeEntityMaterialManager {
    private static TreeEntityMaterialManager __instance;

    public static TreeEntityMaterialManager Instance {
        get {
            if (__instance == null) {
                __instance = new TreeEntityMaterialManager();
            }

            return __instance;
        }
    }

    /// <summary>
    /// Keyed by original material and strength; the entries are never removed.
    /// </summary>
    private Dictionary<MaterialWindSway, Material> windSwayAppliedMaterials;
    private MaterialPropertyBlock materialPropertyBlock;
    private int windSwayStrengthID;

    /// <summary>
    /// Value key whose equality compares the material reference and the exact float strength, so
    /// 0.5 and 0.50001 get separate copies.
    /// </summary>
    private struct MaterialWindSway {
        public Material originalMaterial;
        public float windSwayStrength;

        public bool Equals(MaterialWindSway other) {
            return object.Equals(this.originalMaterial, other.originalMaterial) &&
                   this.windSwayStrength.Equals(other.windSwayStrength);
        }

        public override bool Equals(object obj) {
            if (obj is MaterialWindSway) {
                MaterialWindSway other = (MaterialWindSway) obj;
                return this.Equals(other);
            }

            return false;
        }

        public override int GetHashCode() {
            unchecked {
                // Combines both hashes, multiplying by 397 to spread the material's hash; the
                // unchecked block lets the product wrap instead of throwing on overflow.
                return ((this.originalMaterial != null ? this.originalMaterial.GetHashCode() : 0) * 397) ^
                       this.windSwayStrength.GetHashCode();
            }
        }
    }

    private TreeEntityMaterialManager() {
        this.materialPropertyBlock = new MaterialPropertyBlock();
        this.windSwayAppliedMaterials = new Dictionary<MaterialWindSway, Material>();
        this.windSwayStrengthID = Shader.PropertyToID("_WindSwayStrength");
    }

    public void applyWindSwayMaterials(TreeEntity treeEntity) {
        // A strength of exactly 1 keeps the shared materials untouched.
        if (treeEntity.WindSwayStrength == 1) {
            return;
        }

        foreach (MeshRenderer meshRenderer in treeEntity.GetComponentsInChildren<MeshRenderer>()) {
            // A new array is filled and assigned back as a whole, because sharedMaterials hands
            // out a copy and changing its elements would not affect the renderer.
            Material[] materials = new Material[meshRenderer.sharedMaterials.Length];
            for (int i = 0; i < meshRenderer.sharedMaterials.Length; i++) {
                materials[i] = this.getWindSwayMaterial(meshRenderer, i, treeEntity.WindSwayStrength);
            }

            meshRenderer.sharedMaterials = materials;
        }
    }

    private Material getWindSwayMaterial(MeshRenderer renderer, int materialIndex, float windSwayStrength) {
        Material originalMaterial = renderer.sharedMaterials[materialIndex];
        MaterialWindSway materialWindSway = new MaterialWindSway() {
            originalMaterial = originalMaterial,
            windSwayStrength = windSwayStrength
        };

        if (this.windSwayAppliedMaterials.TryGetValue(materialWindSway, out Material material)) {
            return material;
        }

        // On a cache miss, copies the original material, sets only the sway strength and stores
        // the copy for later trees.
        material = new Material(originalMaterial);
        material.SetFloat(this.windSwayStrengthID, windSwayStrength);

        this.windSwayAppliedMaterials[materialWindSway] = material;

        return material;
    }
}
