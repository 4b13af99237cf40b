/*
 * Ordered collection of land patches. A HashSet of patch IDs runs beside it to give fast,
 * duplicate-free membership tests. Add and remove are keyed on getID, while contains(x, z) uses
 * LandPatch.getLandPatchID, so both must give the same number for a tile.
 */
using System.Collections;
using System.Collections.Generic;

public class LandPatchesList : IEnumerable<LandPatch> {
    /// <summary>
    /// Holds the patches in insertion order, which the indexer and enumeration follow.
    /// </summary>
    public List<LandPatch> landPatches = new List<LandPatch>(100);
    /// <summary>
    /// Holds exactly the IDs of the patches in `landPatches`. Every mutator updates both
    /// collections.
    /// </summary>
    private HashSet<int> landPatchesCache = new HashSet<int>();

    public int Count {
        get { return landPatches.Count; }
    }

    public bool addLandPatch(LandPatch landPatch) {
        int id = landPatch.getID();
        // HashSet.Add returns false for an ID already present, so a duplicate is not appended and
        // the caller gets false.
        if (landPatchesCache.Add(id)) {
            landPatches.Add(landPatch);
            return true;
        }

        return false;
    }

    public bool removeLandPatch(LandPatch landPatch) {
        int id = landPatch.getID();
        if (landPatchesCache.Remove(id)) {
            // Runs only when the ID was present. The list removal is a linear scan.
            landPatches.Remove(landPatch);
            return true;
        }

        return false;
    }

    public bool contains(LandPatch landPatch) {
        return contains(landPatch.x, landPatch.z);
    }

    public bool contains(int x, int z) {
        return landPatchesCache.Contains(LandPatch.getLandPatchID(x, z));
    }

    public void clear() {
        landPatches.Clear();
        // Clears both collections together so they stay in step.
        landPatchesCache.Clear();
    }

    public IEnumerator<LandPatch> GetEnumerator() {
        return landPatches.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    public LandPatch this[int i] {
        get { return landPatches[i]; }
    }
}
