/*
 * On start, applies the given material and lifts the object 0.001 units.
 */
using UnityEngine;

public class PathGhostHelper : MonoBehaviour
{
    public Material material;

    private void Start()
    {
        Utility.turnIntoMaterial(this.transform, this.material);
        this.transform.Translate(0f, 0.001f, 0f);
    }
}
