/*
 * Debug panel for testing rendering optimizations. With a list of objects it can toggle their
 * renderers, draw them by hand each frame with Graphics.DrawMesh, merge them into combined meshes
 * ten at a time, or static-batch them. Combine Park is always available: it groups the renderers
 * of all serialized objects by material and merges each group in batches of up to 250.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderingToolsMenu : DebugWindow
{
    /// <summary>
    /// The objects these tools act on; while the list is empty, only the spawn and park buttons
    /// appear.
    /// </summary>
    private List<GameObject> objects = new List<GameObject>();

    /// <summary>
    /// When true, Update also draws each object's mesh directly every frame, alongside whatever
    /// their own renderers draw.
    /// </summary>
    private bool renderSelf = false;

    public override string getName()
    {
        return "Rendering";
    }

    protected override void drawUI()
    {
        if (objects.Count <= 0)
        {
            if (GUILayout.Button("Spawn Objects"))
            {
                spawnObjects();
            }
        }
        else
        {
            if (GUILayout.Button("Toggle Renderers"))
            {
                foreach (GameObject o in objects)
                {
                    Renderer r = o.GetComponent<Renderer>();
                    r.enabled = !r.enabled;
                }
            }
            if (GUILayout.Button("Manual render " + (renderSelf ? "off" : "on")))
            {
                renderSelf = !renderSelf;
            }

            if (GUILayout.Button("Combine"))
            {
                // Batches are taken from a copy, so the objects list stays intact for the loop
                // after merging.
                List<GameObject> part = new List<GameObject>(objects);
                while (part.Count > 0)
                {
                    // create mesh array and material array
                    List<MeshFilter> meshFilters = new List<MeshFilter>();
                    List<Material> materials = new List<Material>();

                    // add up to 10 objects
                    for (int j = 0; j < 10 && part.Count > 0; j++)
                    {
                        // Objects are taken from the end of the copy; 23 objects would form
                        // batches of 10, 10 and 3.
                        GameObject o = part[part.Count - 1];
                        part.RemoveAt(part.Count - 1);

                        meshFilters.Add(o.GetComponent<MeshFilter>());

                        Material m = o.GetComponent<MeshRenderer>().sharedMaterial;
                        if (!materials.Contains(m))
                        {
                            materials.Add(m);
                        }
                    }
                    // create combined mesh
                    CombineInstance[] combine = new CombineInstance[meshFilters.Count];
                    for (int i = 0; i < meshFilters.Count; i++)
                    {
                        combine[i].mesh = meshFilters[i].sharedMesh;
                        // localToWorldMatrix bakes each object's world placement into the combined
                        // vertices, so the new object can stay at the origin.
                        combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
                        meshFilters[i].gameObject.SetActive(false);
                    }
                    GameObject myCombineObject = new GameObject("Combined");
                    myCombineObject.AddComponent<MeshRenderer>();
                    myCombineObject.GetComponent<MeshRenderer>().sharedMaterials = materials.ToArray();
                    myCombineObject.AddComponent<MeshFilter>();

                    myCombineObject.GetComponent<MeshFilter>().mesh = new Mesh();
                    myCombineObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);

                    myCombineObject.gameObject.SetActive(true);
                }
                // Afterwards every source object is active again with its renderer off, so only
                // the combined meshes are visible.
                foreach (GameObject o in objects)
                {
                    o.GetComponent<Renderer>().enabled = false;
                    o.SetActive(true);
                }
            }

            if (GUILayout.Button("Static batch"))
            {
                // The new object is passed as the root for the static batch.
                GameObject go = new GameObject("Static batch");
                // No need for an output parameter, it combines the objects in-place instead
                StaticBatchingUtility.Combine(objects.ToArray(), go);
            }
        }

        if (GUILayout.Button("Combine Park"))
        {
            combinePark();
        }
    }

    private void Update()
    {
        if (!renderSelf)
        {
            return;
        }
        
        for (int i = 0; i < objects.Count; i++)
        {
            GameObject go = objects[i];

            // Uses this DrawMesh overload with position and rotation but no scale, layer 0, and
            // only the first shared material.
            Graphics.DrawMesh(
            go.GetComponent<MeshFilter>().sharedMesh,
            go.transform.position,
            go.transform.rotation,
            go.GetComponent<MeshRenderer>().sharedMaterial, 0);
        }
    }

    private void spawnObjects()
    {
    }

    void combinePark()
    {
        // Groups renderers by their one shared material, so each group can be merged into meshes
        // that use a single material.
        Dictionary<Material, List<GameObject>> arrayByMaterial = new Dictionary<Material, List<GameObject>>();
        // populating dictionary
        foreach (SerializedMonoBehaviour spawnable in gameController.getSerializedObjects())
        {
            foreach (MeshRenderer renderer in spawnable.GetComponentsInChildren<MeshRenderer>())
            {
                // Only static objects whose renderer has at most one material are taken; all other
                // renderers are left as they are.
                if (renderer.sharedMaterials.Length <= 1 && renderer.gameObject.isStatic)
                {
                    Material mat = renderer.sharedMaterial;
                    if (!arrayByMaterial.ContainsKey(mat))
                    {
                        arrayByMaterial.Add(mat, new List<GameObject>());
                    }
                    List<GameObject> theArray = arrayByMaterial[mat];
                    // An object is listed at most once per material.
                    if (!theArray.Contains(renderer.gameObject))
                    {
                        theArray.Add(renderer.gameObject);
                    }
                }
            }
        }

        foreach (List<GameObject> array in arrayByMaterial.Values)
        {
            combineObjects(array);
        }
    }

    /// <summary>
    /// Merges the given objects into new combined objects of up to 250 sources each; meshes that
    /// are not CPU-readable are left out of the merge and keep their own rendering.
    /// </summary>
    void combineObjects(List<GameObject> objects)
    {
        List<GameObject> part = new List<GameObject>(objects);
        while (part.Count > 0)
        {
            // create mesh array and material array
            List<MeshFilter> meshFilters = new List<MeshFilter>();
            List<Material> materials = new List<Material>();

            // add up to 250 objects
            for (int j = 0; j < 250 && part.Count > 0; j++)
            {
                GameObject o = part[part.Count - 1];
                part.RemoveAt(part.Count - 1);

                MeshFilter filter = o.GetComponent<MeshFilter>();

                // CombineMeshes needs mesh data readable on the CPU, so unreadable meshes are
                // skipped and their objects are not deactivated.
                if (filter.sharedMesh.isReadable)
                {
                    meshFilters.Add(filter);
                }

                // The material is recorded even when the mesh was skipped; every object in a group
                // from combinePark shares one material.
                Material m = o.GetComponent<MeshRenderer>().sharedMaterial;
                if (!materials.Contains(m))
                {
                    materials.Add(m);
                }
            }
            // create combined mesh
            CombineInstance[] combine = new CombineInstance[meshFilters.Count];
            for (int i = 0; i < meshFilters.Count; i++)
            {
                combine[i].mesh = meshFilters[i].sharedMesh;
                combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
                meshFilters[i].gameObject.SetActive(false);
            }
            // Each batch holds at least one object, so materials[0] exists; for park groups it is
            // the group's material.
            GameObject myCombineObject = new GameObject("Combined " + materials[0].name);
            myCombineObject.AddComponent<MeshRenderer>();
            myCombineObject.GetComponent<MeshRenderer>().sharedMaterials = materials.ToArray();
            myCombineObject.AddComponent<MeshFilter>();

            myCombineObject.GetComponent<MeshFilter>().mesh = new Mesh();
            // 32-bit indices let one combined mesh hold more than 65535 vertices, which 250
            // objects can exceed.
            myCombineObject.GetComponent<MeshFilter>().mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            myCombineObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);

            myCombineObject.gameObject.SetActive(true);
        }
        // Renderers are disabled only where the mesh was merged; every object, including those
        // deactivated during merging, is made active again.
        foreach (GameObject o in objects)
        {
            if (o.GetComponent<MeshFilter>().sharedMesh.isReadable)
            {
                o.GetComponent<Renderer>().enabled = false;
            }
            o.SetActive(true);
        }
    }
}
