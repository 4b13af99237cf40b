/*
 * Temporarily swaps the renderer's materials using a stack of tagged replacements, whose top entry
 * is shown. The first apply saves the original materials, property blocks, enabled flag and
 * TextMeshPro colour, and reapplyOriginalMaterials restores them when the component is disabled or
 * the stack empties. Push moves an existing tag to the top and pop removes one; both lead to
 * apply, which only acts when the top differs from currentlyActiveReplacement. For TextMeshPro
 * only the colour changes, and a ChunkedMesh component is disabled while a replacement is shown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class MaterialReplacementManager : MonoBehaviour, OnKillListener
{
    /// <summary>
    /// Snapshot of the originals. Null means nothing is captured yet, and onKill clears it so the
    /// next apply captures fresh values.
    /// </summary>
    private MaterialPropertyBlock[] originalPropertyBlocks;
    private Material[] originalMaterials;
    private Color originalColor;
    private bool originalRendererEnabled;

    private new Renderer renderer;
    private TextMeshPro textMeshPro;
    private ChunkedMesh chunkedMesh;

    /// <summary>
    /// The last element is the top of the stack and is the one shown.
    /// </summary>
    private List<ReplacementEntry> replacementStack = new List<ReplacementEntry>();

    /// <summary>
    /// The entry whose material is on the renderer now; apply compares the top against it to skip
    /// repeated work.
    /// </summary>
    private ReplacementEntry currentlyActiveReplacement = null;

    private void Awake()
    {
        renderer = GetComponent<Renderer>();
        textMeshPro = GetComponent<TextMeshPro>();
        chunkedMesh = GetComponent<ChunkedMesh>();
    }

    private void Start()
    {
        apply();
    }

    /// <summary>
    /// OnEnable runs before Start, so on the first enable apply runs twice; the second call returns
    /// early because the top is already active.
    /// </summary>
    private void OnEnable()
    {
        apply();
    }

    /// <summary>
    /// Restores the originals but keeps the stack, so re-enabling shows the top entry again.
    /// </summary>
    private void OnDisable()
    {
        reapplyOriginalMaterials();
    }

    public ReplacementEntry getReplacementEntry(string replacementTag)
    {
        // Searches from the top, so the most recently pushed match wins.
        for (int i = replacementStack.Count - 1; i >= 0; i--)
        {
            if (replacementStack[i].replacementTag.Equals(replacementTag))
            {
                return replacementStack[i];
            }
        }

        return null;
    }

    public ReplacementEntry getActiveReplacementEntry()
    {
        return currentlyActiveReplacement;
    }

    /// <summary>
    /// Adds replacement to the stack. Any replacement entry with the same tag will be moved to the top of the stack. The one on top is applied. Removal of replacements should then be done via popReplacementMaterial.
    /// </summary>
    public ReplacementEntry pushReplacementMaterial(Material replacementMaterial, MaterialPropertyBlock[] replacementMaterialPropertyBlocks, string replacementTag, bool rendererEnabled = true)
    {
        ReplacementEntry removedReplacement = null;

        for (int i = 0; i < replacementStack.Count; i++)
        {
            if (replacementStack[i].replacementTag.Equals(replacementTag))
            {
                // same tag on top of stack --> replace
                if (i >= replacementStack.Count - 1)
                {
                    replacementStack[i].replacementMaterialPropertyBlocks = replacementMaterialPropertyBlocks;
                    reapplyMaterialPropertyBlock();
                    return replacementStack[i];
                }

                // A lower entry with the tag is lifted out and reused, keeping its own material
                // and rendererEnabled rather than the arguments.
                removedReplacement = replacementStack[i];
                replacementStack.RemoveAt(i);
                break;
            }
        }

        if (removedReplacement == null)
        {
            removedReplacement = new ReplacementEntry();
            removedReplacement.replacementTag = replacementTag;
            removedReplacement.replacementMaterial = replacementMaterial;
            removedReplacement.rendererEnabled = rendererEnabled;
        }

        // The property blocks always become the ones passed in, even for a reused entry.
        removedReplacement.replacementMaterialPropertyBlocks = replacementMaterialPropertyBlocks;

        replacementStack.Add(removedReplacement);

        apply();

        return removedReplacement;
    }

    public void popReplacementMaterial(string replacementTag)
    {

        for (int i = replacementStack.Count - 1; i >= 0; i--)
        {
            if(replacementStack[i].replacementTag.Equals(replacementTag))
            {
                replacementStack.RemoveAt(i);

                // After removal, i >= Count only if the removed entry was the top, so apply runs
                // only when the visible entry changes. Example: popping B from [A, B] gives i=1
                // and Count=1, so A is shown.
                if (i >= replacementStack.Count)
                {
                    apply();
                }

                break;
            }
        }

        // An empty stack, including after popping an unknown tag from an empty stack, restores the
        // originals and drops the snapshot.
        if(replacementStack.Count <= 0)
        {
            onKill();
        }
    }

    public void apply()
    {
        // Objects without a Renderer are never changed.
        if (renderer == null)
        {
            return;
        }

        if (replacementStack.Count <= 0)
        {
            return;
        }

        ReplacementEntry replacement = replacementStack[replacementStack.Count - 1];

        if (replacement == currentlyActiveReplacement)
        {
            return;
        }

        // Originals are captured once per snapshot, so switching between replacements never saves
        // replacement materials as originals.
        if (originalMaterials == null)
        {
            originalMaterials = renderer.sharedMaterials;

            if (textMeshPro != null)
            {
                originalColor = textMeshPro.color;
            }
        }

        // Captured separately from the materials, because reapplyWithChangedOriginalMaterials
        // clears only originalMaterials.
        if (originalPropertyBlocks == null)
        {
            originalRendererEnabled = renderer.enabled;

            originalPropertyBlocks = readMaterialPropertyBlocks();
        }

        // The previous entry's listeners hear false before the swap, and the new entry's hear true
        // after it.
        if (currentlyActiveReplacement != null)
        {
            currentlyActiveReplacement.onSetActive(this, false);
        }

        if (textMeshPro == null)
        {
            // Every material slot gets the same replacement material, and the original slot count
            // is kept.
            Material[] materialsToAssign = new Material[originalMaterials.Length];
            for (int i = 0; i < materialsToAssign.Length; i++)
            {
                materialsToAssign[i] = replacement.replacementMaterial;
            }

            renderer.sharedMaterials = materialsToAssign;
        }
        else
        {
            // TextMeshPro keeps its materials and only takes the replacement material's colour.
            textMeshPro.color = replacement.replacementMaterial.color;
        }

        if (chunkedMesh != null)
        {
            chunkedMesh.enabled = false;
        }

        renderer.enabled = replacement.rendererEnabled;

        currentlyActiveReplacement = replacement;

        reapplyMaterialPropertyBlock();

        currentlyActiveReplacement.onSetActive(this, true);
    }

    public void reapply()
    {
        // Clearing the active entry makes apply run fully again. Before that, the top entry takes
        // over whatever property blocks the renderer has right now.
        currentlyActiveReplacement = null;

        if (replacementStack.Count > 0)
        {
            replacementStack[replacementStack.Count - 1].replacementMaterialPropertyBlocks = readMaterialPropertyBlocks();
        }

        apply();
    }

    public void reapplyWithChangedOriginalMaterials()
    {
        // Makes the next apply read renderer.sharedMaterials again as the originals.
        originalMaterials = null;

        reapply();
    }

    private MaterialPropertyBlock[] readMaterialPropertyBlocks()
    {
        MaterialPropertyBlock[] materialPropertyBlocks;

        // One non-empty slot decides the form. If any slot has its own block, one block per slot
        // is copied; otherwise a single renderer-wide block is read. The array length, 1 or the
        // slot count, later decides how blocks are set back.
        bool multipleMaterialPropertyBlocks = false;
        MaterialPropertyBlock tempMaterialPropertyBlock = new MaterialPropertyBlock();
        for (int i = 0; i < renderer.sharedMaterials.Length; i++)
        {
            renderer.GetPropertyBlock(tempMaterialPropertyBlock, i);
            if (!tempMaterialPropertyBlock.isEmpty)
            {
                multipleMaterialPropertyBlocks = true;
                break;
            }
        }

        if (multipleMaterialPropertyBlocks)
        {
            materialPropertyBlocks = new MaterialPropertyBlock[renderer.sharedMaterials.Length];

            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                materialPropertyBlocks[i] = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(materialPropertyBlocks[i], i);
            }
        }
        else
        {
            materialPropertyBlocks = new MaterialPropertyBlock[1];
            materialPropertyBlocks[0] = new MaterialPropertyBlock();

            renderer.GetPropertyBlock(materialPropertyBlocks[0]);
        }

        return materialPropertyBlocks;
    }

    private void reapplyMaterialPropertyBlock()
    {
        if (renderer == null || currentlyActiveReplacement == null || currentlyActiveReplacement.replacementMaterialPropertyBlocks == null || currentlyActiveReplacement.replacementMaterialPropertyBlocks.Length == 0)
        {
            return;
        }

        // More than one block means per-slot blocks, so the renderer-wide block is cleared and
        // each slot is set. Otherwise every slot's block is cleared and the single block is set
        // renderer-wide, so the two forms never mix.
        if (currentlyActiveReplacement.replacementMaterialPropertyBlocks.Length > 1)
        {
            renderer.SetPropertyBlock(null);
            for (int i = 0; i < currentlyActiveReplacement.replacementMaterialPropertyBlocks.Length; i++)
            {
                renderer.SetPropertyBlock(currentlyActiveReplacement.replacementMaterialPropertyBlocks[i], i);
            }
        }
        else
        {
            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                renderer.SetPropertyBlock(null, i);
            }

            renderer.SetPropertyBlock(currentlyActiveReplacement.replacementMaterialPropertyBlocks[0]);
        }
    }


    private void reapplyOriginalMaterials()
    {
        // Runs only when a snapshot exists, and leaves the stack itself unchanged.
        if (renderer != null && originalMaterials != null)
        {
            if (textMeshPro == null)
            {
                renderer.sharedMaterials = originalMaterials;
            }
            else
            {
                textMeshPro.color = originalColor;
            }

            if (originalPropertyBlocks.Length > 1)
            {
                renderer.SetPropertyBlock(null);
                for (int i = 0; i < originalPropertyBlocks.Length; i++)
                {
                    renderer.SetPropertyBlock(originalPropertyBlocks[i], i);
                }
            }
            else
            {
                for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    renderer.SetPropertyBlock(null, i);
                }

                renderer.SetPropertyBlock(originalPropertyBlocks[0]);
            }


            renderer.enabled = originalRendererEnabled;


            // Listeners of the shown entry are told it is no longer active.
            if (currentlyActiveReplacement != null)
            {
                currentlyActiveReplacement.onSetActive(this, false);
            }

            currentlyActiveReplacement = null;

            if (chunkedMesh != null)
            {
                chunkedMesh.enabled = true;
            }
        }
    }

    /// <summary>
    /// Called when the stack empties; the next push then captures a new snapshot of the originals.
    /// </summary>
    public void onKill()
    {
        reapplyOriginalMaterials();

        originalMaterials = null;
        originalPropertyBlocks = null;
    }

    /// <summary>
    /// One stack entry. OnActiveChanged fires with true when the entry becomes the shown one, and
    /// with false when it is replaced or the originals are restored.
    /// </summary>
    public class ReplacementEntry
    {
        public delegate void OnActiveChangedHandler(MaterialReplacementManager materialReplacementManager, ReplacementEntry replacementEntry, bool isActive);

        public string replacementTag;
        public int replacementTagInt;
        public Material replacementMaterial;
        public MaterialPropertyBlock[] replacementMaterialPropertyBlocks;
        public bool rendererEnabled = true;

        public event OnActiveChangedHandler OnActiveChanged;
        public void onSetActive(MaterialReplacementManager materialReplacementManager, bool isActive)
        {
            if (OnActiveChanged != null)
            {
                OnActiveChanged.Invoke(materialReplacementManager, this, isActive);
            }
        }
    }
}
