using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Dynamic quad that adapts to the terrain and is updated every frame.
/// </summary>
public class TerrainProjectedQuad : TerrainQuad
{
    /// <summary>
    /// Refits to the ground every frame; project() skips the mesh upload when nothing moved.
    /// </summary>
    private void Update()
    {
        project();
    }
}
