/*
 * Gives a view of a LandPatchesList with no add, remove or clear. Every member forwards to the
 * wrapped list, so later changes to that list show through the view at once.
 */
using System.Collections;
using System.Collections.Generic;

public class LandPatchesListReadOnly : IEnumerable<LandPatch> {
    private LandPatchesList landPatchesList;

    public LandPatchesListReadOnly(LandPatchesList landPatchesList) {
        this.landPatchesList = landPatchesList;
    }

    public int Count {
        get { return landPatchesList.Count; }
    }

    public bool contains(LandPatch landPatch) {
        return landPatchesList.contains(landPatch);
    }

    public bool contains(int x, int z) {
        return landPatchesList.contains(x, z);
    }

    public IEnumerator<LandPatch> GetEnumerator() {
        return landPatchesList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    public LandPatch this[int i] {
        // Uses the wrapped list's insertion order.
        get { return landPatchesList[i]; }
    }
}
