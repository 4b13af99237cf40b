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
        float[] arr = new float[4];
        
        for (int i = landPatchFromX; i <= landPatchToX; i++) {
            for (int k = landPatchFromZ; k <= landPatchToZ; k++) {
                LandPatch landPatch = GameController.Instance.park.getTerrain(i, k);

                for (int j = 0; j < 4; j++) {
                    arr[j] = landPatch.h[j];
                }
                
                bool flag = true;
                while (flag) {
                    for (int j = 0; j < 4; j++) {
                        float num = height - landPatch.h[j];
                        float num2 = Mathf.Sign(num) * slopeHeight;
                        num2 = Mathf.Min(num * Mathf.Sign(num2), num2);
                        if (smooth) {
                            costsIncreasedCount += LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, j, num2, true);
                        }else {
                            costsIncreasedCount += landPatch.changeHeight(j, num2, true);
                        }
                    }
                    flag = false;
                    for (int j = 0; j < 4; j++) {
                        if (landPatch.h[j] != arr[j]) {
                            flag = true;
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
