/*
 * Levels a rectangle of land patches toward a target height, between prepareTerraforming and
 * completeTerraforming. Each patch in the inclusive X and Z ranges has its four corners moved by
 * at most slopeHeight per pass, through the smoothing helper or directly. Passes repeat until no
 * corner changes. The returned counts are summed and passed to Terraformer.applyChangedCornerCosts
 * together with the rectangle's upper corner.
 */
using System;
using Parkitect.UI;
using UnityEngine;
[Serializable]
public class TerrainFlattenCommand : OrderedCommand {
    [SerializeField]
    private int landPatchFromX;
    [SerializeField]
    private int landPatchFromZ;
    [SerializeField]
    private int landPatchToX;
    [SerializeField]
    private int landPatchToZ;
    [SerializeField]
    private float height;
    [SerializeField]
    private float slopeHeight;
    [SerializeField]
    private bool smooth;
    
    public TerrainFlattenCommand() {
    }

    public TerrainFlattenCommand(int landPatchFromX, int landPatchFromZ, int landPatchToX, int landPatchToZ, float height, float slopeHeight, bool smooth) {
        this.landPatchFromX = landPatchFromX;
        this.landPatchFromZ = landPatchFromZ;
        this.landPatchToX = landPatchToX;
        this.landPatchToZ = landPatchToZ;
        this.height = height;
        this.slopeHeight = slopeHeight;
        this.smooth = smooth;
    }

    public override void run() {
        GameController.Instance.park.prepareTerraforming();
        int costsIncreasedCount = 0;
        // Holds the corner heights from the previous pass, so the loop can tell when a pass
        // changed nothing.
        float[] arr = new float[4];
        
        for (int i = landPatchFromX; i <= landPatchToX; i++) {
            for (int k = landPatchFromZ; k <= landPatchToZ; k++) {
                LandPatch landPatch = GameController.Instance.park.getTerrain(i, k);

                for (int j = 0; j < 4; j++) {
                    arr[j] = landPatch.h[j];
                }
                
                bool heightsChanged = true;
                // The loop ends only after a full pass leaves all four corners exactly as they
                // were before it.
                while (heightsChanged) {
                    for (int j = 0; j < 4; j++) {
                        float heightDifference = height - landPatch.h[j];
                        // Each step is slopeHeight toward the target, capped by the remaining
                        // distance. Example: target 5, corner 4.2, slopeHeight 0.5 gives a step of
                        // 0.5, then a step of min(0.3, 0.5) = 0.3, reaching 5. At the target the
                        // cap is 0, so the step is 0.
                        float heightChange = Mathf.Sign(heightDifference) * slopeHeight;
                        heightChange = Mathf.Min(heightDifference * Mathf.Sign(heightChange), heightChange);
                        if (smooth) {
                            costsIncreasedCount += LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, j, heightChange, true);
                        }else {
                            costsIncreasedCount += landPatch.changeHeight(j, heightChange, true);
                        }
                    }
                    heightsChanged = false;
                    for (int j = 0; j < 4; j++) {
                        if (landPatch.h[j] != arr[j]) {
                            heightsChanged = true;
                        }

                        arr[j] = landPatch.h[j];
                    }
                }
            }
        }
        Terraformer.applyChangedCornerCosts(costsIncreasedCount, landPatchToX, landPatchToZ);
        GameController.Instance.park.completeTerraforming();
    }
}
