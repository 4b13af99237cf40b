using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Trash overlay that tints paths, trash bins and toilets on a scale from clean grey to dirty red.
/// It uses the material manager utilities, keyed by the "TrashVis" tag. A coroutine walks all
/// serialized objects every 1.5 real-time seconds and recolours each supported type from its own
/// dirt measure. It reuses one MaterialPropertyBlock for every colour it sets. onDestroy removes
/// the tag's material managers from every path, bin and toilet.
/// </summary>
public class TrashStatVisualizer : StatVisualizer {
    
    private Color cleanColor = new Color(0.8f, 0.8f, 0.8f);
    private Color dirtyColor = new Color(0.8f, 0f, 0f);

    private MaterialPropertyBlock materialPropertyBlock;
    
    private int colorID;

    protected override void initialize() {
        visualizerTag = "TrashVis";
        legend.addEntry(cleanColor, I18N.GetParticularString("TrashVisualization", "Clean"),null);
        legend.addEntry(dirtyColor, I18N.GetParticularString("TrashVisualization", "Dirty"),null);
    }

    void Awake() {
        // The shader property id is looked up once, so each recolour avoids a string lookup.
        colorID = Shader.PropertyToID("_Color");
        materialPropertyBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// Runs until the visualizer is stopped. WaitForSecondsRealtime keeps the 1.5 s refresh going
    /// even when time scale is 0.
    /// </summary>
    public override IEnumerator update() {
        while (true) {
            var smbs = GameController.Instance.getSerializedObjects();
            // Counts objects that already had the overlay applied. Once the count exceeds 100 at
            // the check, the coroutine waits one frame and resets it.
            int updatedObjects = 0;
            for (int i = 0; i < smbs.Count; i++) {
                {
                    var path = smbs[i] as Path;
                    if (path != null) {
                        if (updateVisualizationFor(path)) updatedObjects++;
                        // Each object is handled by its first matching type only.
                        continue;
                    }
                }
                {
                    var bin = smbs[i] as TrashBin;
                    if (bin != null) {
                        if(updateVisualizationFor(bin)) updatedObjects++;
                        continue;
                    }
                }
                {
                    var toilet = smbs[i] as Toilet;
                    if (toilet != null) {
                        if(updateVisualizationFor(toilet)) updatedObjects++;
                        continue;
                    }
                }
                if (updatedObjects > 100) {
                    updatedObjects = 0;
                    yield return null;
                }
            }
            yield return new WaitForSecondsRealtime(1.5f);
        }
    }

    protected override void onDestroy() {
        foreach (var smb in GameController.Instance.getSerializedObjects()) {
            if (smb is Path || smb is TrashBin || smb is Toilet) {
                Utility.destroyMaterialManager(smb.transform, visualizerTag, true);
            }
        }
    }

    private bool updateVisualizationFor(Toilet toilet) {
        var state = Utility.isMaterialManagerApplied(toilet.transform, visualizerTag);
        // needsCleaningPercentage drives the colour directly: 0 gives grey and 1 gives full red.
        materialPropertyBlock.SetColor(colorID, Color.Lerp(cleanColor, dirtyColor, toilet.needsCleaningPercentage));
        Utility.attachMaterialManager(toilet.transform, visualizerTag, material, new[] {materialPropertyBlock});
        return state;
    }
    
    private bool updateVisualizationFor(TrashBin bin) {
        var state = Utility.isMaterialManagerApplied(bin.transform, visualizerTag);
        // Only the top fifth of the fill range shows: 80% full or less is clean, 90% is halfway,
        // and a vandalized bin counts as full.
        materialPropertyBlock.SetColor(colorID, Color.Lerp(cleanColor, dirtyColor, Mathf.InverseLerp(0.8f, 1f, bin.hasBeenVandalized ? 1f : bin.getFillPercentage())));
        Utility.attachMaterialManager(bin.transform, visualizerTag, material, new[] {materialPropertyBlock});
        return state;
    }
    
    private bool updateVisualizationFor(Path path) {
        var state = Utility.isMaterialManagerApplied(path.transform, visualizerTag);
        // dirtCount is mapped from 0 to 3 and clamped: 1 dirt gives one third of the way to red,
        // and 3 or more gives full red.
        materialPropertyBlock.SetColor(colorID, Color.Lerp(cleanColor, dirtyColor, Mathf.InverseLerp(0, 3, path.dirtCount)));
        if (path.tile != null) {
            Utility.attachMaterialManager(path.tile.transform, visualizerTag, material, new[] {materialPropertyBlock});
        }
        if (path.platform != null) {
            Utility.attachMaterialManagerRecursive(path.platform.transform, visualizerTag, material, new[] {materialPropertyBlock}, false);
        }
        // Up to four attachment slots are read. Trash bins are skipped here because the main loop
        // colours them itself.
        if (path.getPathAttachmentsCount() > 0) {
            var attachments = path.getPathAttachments();
            for (int i = 0; i < 4; i++) {
                var att = attachments[i];
                if ( att != null && !(att is TrashBin)) {
                    if (att.hasBeenVandalized) {
                        // A vandalized attachment is forced fully dirty; any other attachment has
                        // its overlay removed instead.
                        materialPropertyBlock.SetColor(colorID, dirtyColor);
                        Utility.attachMaterialManager(att.transform, visualizerTag, material, new[] {materialPropertyBlock});
                    } else {
                        Utility.destroyMaterialManager(att.transform, visualizerTag, false);
                    }
                }
            }
        }
        return state;
    }
}
