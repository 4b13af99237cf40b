/*
 * Raises or lowers terrain by delta. With size 0 it changes one corner of one land patch;
 * otherwise it works on a size-by-size block of patches starting at landPatchX, landPatchZ. For a
 * block it first finds the lowest and highest heights in the area. It then moves only corners at
 * the low extreme when raising, or at the high extreme when lowering, so repeated use levels the
 * block before moving it as a whole. All changes sit between prepareTerraforming and
 * completeTerraforming, and the summed counts drive the terraform sound and
 * Terraformer.applyChangedCornerCosts.
 */
using System;
using Parkitect.UI;
using UnityEngine;

[Serializable]
public class TerrainSmoothChangeHeightCommand : OrderedCommand {
    [SerializeField]
    private int landPatchX;
    [SerializeField]
    private int landPatchZ;
    [SerializeField]
    private int cornerIndex;
    [SerializeField]
    private float delta;
    [SerializeField]
    private int size;
    [SerializeField]
    private bool smooth;

    public TerrainSmoothChangeHeightCommand() {
    }

    public TerrainSmoothChangeHeightCommand(int landPatchX, int landPatchZ, int cornerIndex, float delta, int size,
        bool smooth) {
        this.landPatchX = landPatchX;
        this.landPatchZ = landPatchZ;
        this.cornerIndex = cornerIndex;
        this.delta = delta;
        this.size = size;
        this.smooth = smooth;
    }

    public override void run() {

        GameController.Instance.park.prepareTerraforming();
        int costsIncreasedCount = 0;
        // A single corner chosen by cornerIndex receives delta unchanged, with no check against
        // the area heights.
        if (size == 0) {

            LandPatch landPatch = GameController.Instance.park.getTerrain(landPatchX, landPatchZ);
            if (smooth) {
                costsIncreasedCount +=
                    LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, cornerIndex, delta, true);
            } else {
                costsIncreasedCount += landPatch.changeHeight(cornerIndex, delta, true);
            }
        } else {
            // The values start at the opposite extremes, so the first patch sets both of them.
            float lowestAreaHeight = float.MaxValue;
            float highestAreaHeight = float.MinValue;

            // The end of each range is clamped to 0..xSize (or zSize), so a block running past the
            // park's far edge stops at that edge.
            for (int i = landPatchX;
                 i < Mathf.Clamp(landPatchX + size, 0, GameController.Instance.park.xSize);
                 i++) {
                for (int k = landPatchZ;
                     k < Mathf.Clamp(landPatchZ + size, 0, GameController.Instance.park.zSize);
                     k++) {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(i, k);

                    lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.getLowestHeight());
                    highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.getHighestHeight());
                }
            }
            
            for (int i = landPatchX;
                 i < Mathf.Clamp(landPatchX + size, 0, GameController.Instance.park.xSize);
                 i++) {
                for (int k = landPatchZ;
                     k < Mathf.Clamp(landPatchZ + size, 0, GameController.Instance.park.zSize);
                     k++) {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(i, k);
                    // Direct mode tests every corner against the fixed range from the first pass.
                    // Example: raising corners at 1, 2, 2 and 3 with an area range of 1..3 moves
                    // only the corner at 1.
                    if (!smooth) {
                        if (shouldChangeCornerHeight(landPatch, 0, delta, lowestAreaHeight, highestAreaHeight)) {
                            costsIncreasedCount += landPatch.changeHeight(0, delta, true);
                        }
                        if (shouldChangeCornerHeight(landPatch, 1, delta, lowestAreaHeight, highestAreaHeight)) {
                            costsIncreasedCount += landPatch.changeHeight(1, delta, true);
                        }
                        if (shouldChangeCornerHeight(landPatch, 2, delta, lowestAreaHeight, highestAreaHeight)) {
                            costsIncreasedCount += landPatch.changeHeight(2, delta, true);
                        }
                        if (shouldChangeCornerHeight(landPatch, 3, delta, lowestAreaHeight, highestAreaHeight)) {
                            costsIncreasedCount += landPatch.changeHeight(3, delta, true);
                        }
                    }else {

                        // this is an very gross hack that allows us to still raise all 4 edges when we select a section that is smaller than the landpatch itself
                        // the reason for this is this looped code: for (int i = landPatchX; i < Mathf.Clamp(landPatchX + size, 0, GameController.Instance.park.xSize); i++)

                        bool raiseDown0 =
                            shouldChangeCornerHeight(landPatch, 0, delta, lowestAreaHeight, highestAreaHeight);
                        if (raiseDown0) {
                            costsIncreasedCount +=
                                LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, 0, delta, true);
                        }
                        // After each corner, the range is widened with that corner's current
                        // height. Later corners, and later patches, are therefore tested against
                        // the widened range rather than the range from the first pass.
                        lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.h[0]);
                        highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.h[0]);
                        bool raiseDown1 =
                            shouldChangeCornerHeight(landPatch, 1, delta, lowestAreaHeight, highestAreaHeight);
                        if (raiseDown1) {
                            costsIncreasedCount +=
                                LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, 1, delta, true);
                        }
                        lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.h[1]);
                        highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.h[1]);
                        bool raiseDown2 =
                            shouldChangeCornerHeight(landPatch, 2, delta, lowestAreaHeight, highestAreaHeight);
                        if (raiseDown2) {
                            costsIncreasedCount +=
                                LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, 2, delta, true);
                        }
                        lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.h[2]);
                        highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.h[2]);
                        bool raiseDown3 =
                            shouldChangeCornerHeight(landPatch, 3, delta, lowestAreaHeight, highestAreaHeight);
                        if (raiseDown3) {
                            costsIncreasedCount +=
                                LandPatch.smoothChangeHeight(GameController.Instance.park, landPatch, 3, delta, true);
                        }
                    }
                }
            }
        }
        // The sound plays only on the issuing instance, and only when the calls reported a
        // positive total.
        if (costsIncreasedCount > 0) {
            if (isOwnCommand) {
                ScriptableSingleton<SoundAssetManager>.Instance.buildTerraform.play2D(-1f);
            }
        }

        Terraformer.applyChangedCornerCosts(costsIncreasedCount, landPatchX, landPatchZ);
        GameController.Instance.park.completeTerraforming();
    }

    /// <summary>
    /// A flat area, where lowest equals highest, lets every corner move. Otherwise raising (dir
    /// &gt; 0) picks corners at or below the lowest height, and any other dir, including 0, picks
    /// corners at or above the highest. Example: raising with range 2..4 moves a corner at 2 but
    /// not one at 3.
    /// </summary>
    private bool shouldChangeCornerHeight(LandPatch landPatch, int corner, float dir, float lowestAreaHeight,
        float highestAreaHeight) {
        if (lowestAreaHeight == highestAreaHeight) {
            return true;
        }

        if (dir > 0) {
          return  landPatch.h[corner] <= lowestAreaHeight;
        } else {
            return landPatch.h[corner] >= highestAreaHeight;
        }
    }
} 
