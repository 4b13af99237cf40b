/// <summary>
/// This class holds information about a specific landpatch's neighbour.
/// </summary>
public class LandPatchNeighbour {
    public LandPatch landPatch;
    public int side;
}
