/*
 * Builds lookup tables of texture-atlas offsets for face parts, so a renderer can show one cell of
 * a shared face texture by applying a property block instead of creating a material per face.
 * OnEnable fills every table by passing grid coordinates to getUVOffset, directly or through
 * getMaterialPropertyBlock, which wraps the offset in a block under "_UVOffset". The tables exist
 * only after OnEnable has run.
 */
using System;
using UnityEngine;

public class PeopleFaceMaterialManager : ScriptableSingleton<PeopleFaceMaterialManager>
{
    public Material baseMaterial;

    /// <summary>
    /// These tables are not saved with the asset and are rebuilt on every OnEnable. Only
    /// baseMaterial is serialized.
    /// </summary>
    [NonSerialized] public MaterialPropertyBlock[] eyeMaterialPropertyBlocks;
    [NonSerialized] public MaterialPropertyBlock[] browMaterialPropertyBlocks;
    [NonSerialized] public Vector2[] eyeUVOffsets;
    [NonSerialized] public Vector2[] browUVOffsets;
    [NonSerialized] public MaterialPropertyBlock[] mouthMaterialPropertyBlocks;

    public void OnEnable()
    {
        // Sixteen cells from the two left columns of an 8 by 8 grid, ordered row by row, so entry
        // i is column i % 2, row i / 2. Entry 5 is therefore column 1, row 2.
        this.eyeMaterialPropertyBlocks = new MaterialPropertyBlock[]
        {
            this.getMaterialPropertyBlock(0, 0, 8, 8), this.getMaterialPropertyBlock(1, 0, 8, 8),
            this.getMaterialPropertyBlock(0, 1, 8, 8), this.getMaterialPropertyBlock(1, 1, 8, 8),
            this.getMaterialPropertyBlock(0, 2, 8, 8), this.getMaterialPropertyBlock(1, 2, 8, 8),
            this.getMaterialPropertyBlock(0, 3, 8, 8), this.getMaterialPropertyBlock(1, 3, 8, 8),
            this.getMaterialPropertyBlock(0, 4, 8, 8), this.getMaterialPropertyBlock(1, 4, 8, 8),
            this.getMaterialPropertyBlock(0, 5, 8, 8), this.getMaterialPropertyBlock(1, 5, 8, 8),
            this.getMaterialPropertyBlock(0, 6, 8, 8), this.getMaterialPropertyBlock(1, 6, 8, 8),
            this.getMaterialPropertyBlock(0, 7, 8, 8), this.getMaterialPropertyBlock(1, 7, 8, 8)
        };

        // Uses the same order as the eye blocks, so entry i here is the same offset that entry i
        // there stores in its block.
        this.eyeUVOffsets = new Vector2[]
        {
            this.getUVOffset(0, 0, 8, 8), this.getUVOffset(1, 0, 8, 8),
            this.getUVOffset(0, 1, 8, 8), this.getUVOffset(1, 1, 8, 8),
            this.getUVOffset(0, 2, 8, 8), this.getUVOffset(1, 2, 8, 8),
            this.getUVOffset(0, 3, 8, 8), this.getUVOffset(1, 3, 8, 8),
            this.getUVOffset(0, 4, 8, 8), this.getUVOffset(1, 4, 8, 8),
            this.getUVOffset(0, 5, 8, 8), this.getUVOffset(1, 5, 8, 8),
            this.getUVOffset(0, 6, 8, 8), this.getUVOffset(1, 6, 8, 8),
            this.getUVOffset(0, 7, 8, 8), this.getUVOffset(1, 7, 8, 8)
        };

        // Holds the same offsets as the eye blocks but in separate block objects, so changing one
        // table's blocks does not affect the other.
        this.browMaterialPropertyBlocks = new MaterialPropertyBlock[]
        {
            this.getMaterialPropertyBlock(0, 0, 8, 8), this.getMaterialPropertyBlock(1, 0, 8, 8),
            this.getMaterialPropertyBlock(0, 1, 8, 8), this.getMaterialPropertyBlock(1, 1, 8, 8),
            this.getMaterialPropertyBlock(0, 2, 8, 8), this.getMaterialPropertyBlock(1, 2, 8, 8),
            this.getMaterialPropertyBlock(0, 3, 8, 8), this.getMaterialPropertyBlock(1, 3, 8, 8),
            this.getMaterialPropertyBlock(0, 4, 8, 8), this.getMaterialPropertyBlock(1, 4, 8, 8),
            this.getMaterialPropertyBlock(0, 5, 8, 8), this.getMaterialPropertyBlock(1, 5, 8, 8),
            this.getMaterialPropertyBlock(0, 6, 8, 8), this.getMaterialPropertyBlock(1, 6, 8, 8),
            this.getMaterialPropertyBlock(0, 7, 8, 8), this.getMaterialPropertyBlock(1, 7, 8, 8)
        };

        this.browUVOffsets = new Vector2[]
        {
            this.getUVOffset(0, 0, 8, 8), this.getUVOffset(1, 0, 8, 8),
            this.getUVOffset(0, 1, 8, 8), this.getUVOffset(1, 1, 8, 8),
            this.getUVOffset(0, 2, 8, 8), this.getUVOffset(1, 2, 8, 8),
            this.getUVOffset(0, 3, 8, 8), this.getUVOffset(1, 3, 8, 8),
            this.getUVOffset(0, 4, 8, 8), this.getUVOffset(1, 4, 8, 8),
            this.getUVOffset(0, 5, 8, 8), this.getUVOffset(1, 5, 8, 8),
            this.getUVOffset(0, 6, 8, 8), this.getUVOffset(1, 6, 8, 8),
            this.getUVOffset(0, 7, 8, 8), this.getUVOffset(1, 7, 8, 8)
        };

        // Ordered column by column on a grid 4 wide and 8 tall, so entry i is column i / 8, row i
        // % 8. The sixteen entries match the sixteen MouthType values, 0 to 15.
        this.mouthMaterialPropertyBlocks = new MaterialPropertyBlock[]
        {
            this.getMaterialPropertyBlock(0, 0, 4, 8), this.getMaterialPropertyBlock(0, 1, 4, 8),
            this.getMaterialPropertyBlock(0, 2, 4, 8), this.getMaterialPropertyBlock(0, 3, 4, 8),
            this.getMaterialPropertyBlock(0, 4, 4, 8), this.getMaterialPropertyBlock(0, 5, 4, 8),
            this.getMaterialPropertyBlock(0, 6, 4, 8), this.getMaterialPropertyBlock(0, 7, 4, 8),
            this.getMaterialPropertyBlock(1, 0, 4, 8), this.getMaterialPropertyBlock(1, 1, 4, 8),
            this.getMaterialPropertyBlock(1, 2, 4, 8), this.getMaterialPropertyBlock(1, 3, 4, 8),
            this.getMaterialPropertyBlock(1, 4, 4, 8), this.getMaterialPropertyBlock(1, 5, 4, 8),
            this.getMaterialPropertyBlock(1, 6, 4, 8), this.getMaterialPropertyBlock(1, 7, 4, 8)
        };
    }

    private MaterialPropertyBlock getMaterialPropertyBlock(int x, int y, int width, int height)
    {
        MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
        // Casting the Vector2 to Vector4 sets z and w to 0. Each block carries only this one
        // property, so a renderer using it overrides nothing else.
        materialPropertyBlock.SetVector("_UVOffset", (Vector4)this.getUVOffset(x, y, width, height));
        return materialPropertyBlock;
    }

    private Vector2 getUVOffset(int x, int y, int width, int height)
    {
        // Gives the top-left corner of cell (x, y) as a fraction of the texture. The y value is
        // negated so that higher rows step downward in V. For example, eye cell (1, 3) on 8 by 8
        // gives (0.125, -0.375), and mouth cell (1, 2) on 4 by 8 gives (0.25, -0.25).
        return new Vector2((float)x / (float)width, (float)-y / (float)height);
    }

    public enum MouthType
    {
        VERY_HAPPY = 0,
        HAPPY = 1,
        NEUTRAL = 2,
        SAD = 3,
        VERY_SAD = 4,
        ANGRY = 5,
        SICK = 6,
        VERY_SICK = 7,
        BARFING = 8,
        SHOUTING = 9,
        TILDE = 10,
        SMUG = 11,
        SURPRISED = 12,
        VERY_HAPPY_ALTERNATE = 13,
        SCREAMING = 14,
        BLANK = 15,
    }
}
