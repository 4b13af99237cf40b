/*
 * Fills a gridSize × gridSize grid with randomly assembled peeps and lets a Respawn button replace
 * them all. spawn destroys the previous instances. For each cell it then instantiates rootGO,
 * stitches random body parts, and optimizes the transform hierarchy keeping the head, right-hand
 * attachment and root joints. It adds hair and colors, rebinds the Animator and records the
 * instance. At the end it logs the count and the elapsed real time.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestPeepSpawner : MonoBehaviour
{
    public int gridSize = 2;
    public float cellSize = 1;
    public BodyPartsContainer bodyPartsContainer;
    public Palette skinColorPalette;
    private List<GameObject> spawnedPeeps = new List<GameObject>();

    public GameObject rootGO;
    
    void Start()
    {
        spawn();
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(0, 0, 60, 20), "Respawn"))
        {
            spawn();
        }
    }

    void spawn()
    {
        foreach (var go in spawnedPeeps)
        {
            // Destroy takes effect at the end of the frame. Clearing the list drops the old
            // references, so the new batch starts from an empty list.
            Destroy(go);
        }
        spawnedPeeps.Clear();

        float now = Time.realtimeSinceStartup;
        
        for (int x = 0; x < gridSize; x++)
        {
            for (int z = 0; z < gridSize; z++)
            {
                GameObject instance = Instantiate(rootGO);
                instance.SetActive(true);
                // Cells are cellSize apart on x and z. For example, gridSize 2 and cellSize 1
                // place peeps at (0,0,0), (0,0,1), (1,0,0) and (1,0,1).
                instance.transform.position = new Vector3(x*cellSize, 0, z*cellSize);

                PersonStitcher.stitch(instance, bodyPartsContainer, Random.Range(0, bodyPartsContainer.getHeadsCount(true)), Random.Range(0, bodyPartsContainer.getTorsosCount(true)), Random.Range(0, bodyPartsContainer.getLegsCount(true)));

                Transform head = ExtensionMethods.FindRecursive(instance.transform, "HeadJ");
                Transform hand = ExtensionMethods.FindRecursive(instance.transform, "R_handAttachment");
                Transform root = ExtensionMethods.FindRecursive(instance.transform, "ROOTJ");

                // The three joints are looked up while the hierarchy is still full, since
                // optimizing keeps only the named transforms. The hair added below is parented to
                // head, which is one of them.
                AnimatorUtility.OptimizeTransformHierarchy(instance, new string[]{head.name, hand.name, root.name});

                var skinnedMeshRenderer = instance.GetComponent<SkinnedMeshRenderer>();
                skinnedMeshRenderer.localBounds = skinnedMeshRenderer.sharedMesh.bounds;
            
                GameObject originalHairGO = bodyPartsContainer.getHairstyle(Random.Range(0, bodyPartsContainer.getHairstylesCount(true)), true);
                GameObject hairGO = (GameObject) Instantiate(originalHairGO);
                hairGO.transform.parent = head;
                hairGO.transform.localPosition = Vector3.zero;
                hairGO.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);
                
                var customColors = instance.AddComponent<CustomColors>();
                Color[] colors = new Color[3];
                var hairstyleGo = hairGO.GetComponent<HairStyleColorPalette>();
                if (hairstyleGo != null)
                {
                    // A hairstyle without a palette leaves colors[0] at its default value.
                    colors[0] = hairstyleGo.getRandomColor(new System.Random());
                }

                colors[1] = skinColorPalette.getRandomColor();
                colors[2] = Utility.RandomSaturatedColor();
                customColors.setColors(colors, false);

                var animator = instance.GetComponent<Animator>();
                animator.Rebind();
                animator.SetFloat(Person.animationParamWalkingSpeed, 0.25f);
                
                spawnedPeeps.Add(instance);
            }
        }
        
        // realtimeSinceStartup is in seconds, so the difference times 1000 gives milliseconds. The
        // count is gridSize squared, for example 4 for gridSize 2.
        Debug.Log("Spawned " + (gridSize*gridSize) + " peeps in " + (Time.realtimeSinceStartup - now)*1000 + "ms");
    }
}
