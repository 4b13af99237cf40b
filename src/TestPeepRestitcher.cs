/*
 * Spawns a peep from rootGO and lets a Respawn button restitch the same instance with new random
 * body parts. spawn deoptimizes the transform hierarchy so every bone exists, stitches the parts,
 * then re-optimizes it keeping only the head, right-hand attachment and root joints exposed. It
 * then restores the captured transform and rebinds the Animator. Hair and colors are added only on
 * the first spawn, while no CustomColors component exists yet.
 */
using UnityEngine;

public class TestPeepRestitcher : MonoBehaviour
{
    public BodyPartsContainer bodyPartsContainer;
    public Palette skinColorPalette;
    private GameObject spawnedPeep;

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
        float now = Time.realtimeSinceStartup;

        // The instance is created only once; later calls reuse it.
        if (spawnedPeep == null)
        {
            spawnedPeep = Instantiate(rootGO);
            spawnedPeep.transform.position = Vector3.zero;
        }
        spawnedPeep.SetActive(true);
        
        // These values are written back after the hierarchy is rebuilt, so the peep keeps its
        // placement across restitching.
        var position = spawnedPeep.transform.position;
        var rotation = spawnedPeep.transform.rotation;
        var scale = spawnedPeep.transform.localScale;
        
        // The hierarchy must be full before stitching and before FindRecursive looks up joints,
        // because an optimized hierarchy keeps only its exposed transforms as objects.
        AnimatorUtility.DeoptimizeTransformHierarchy(spawnedPeep);
        PersonStitcher.stitch(spawnedPeep, bodyPartsContainer, Random.Range(0, bodyPartsContainer.getHeadsCount(true)), Random.Range(0, bodyPartsContainer.getTorsosCount(true)), Random.Range(0, bodyPartsContainer.getLegsCount(true)));

        Transform head = ExtensionMethods.FindRecursive(spawnedPeep.transform, "HeadJ");
        Transform hand = ExtensionMethods.FindRecursive(spawnedPeep.transform, "R_handAttachment");
        Transform root = ExtensionMethods.FindRecursive(spawnedPeep.transform, "ROOTJ");
        
        AnimatorUtility.OptimizeTransformHierarchy(spawnedPeep, new string[]{head.name, hand.name, root.name});
        
        spawnedPeep.transform.position = position;
        spawnedPeep.transform.rotation = rotation;
        spawnedPeep.transform.localScale = scale;

        var skinnedMeshRenderer = spawnedPeep.GetComponent<SkinnedMeshRenderer>();
        // Culling then uses the extent of the stitched mesh.
        skinnedMeshRenderer.localBounds = skinnedMeshRenderer.sharedMesh.bounds;
        
        if (spawnedPeep.GetComponent<CustomColors>() == null)
        {
            GameObject originalHairGO = bodyPartsContainer.getHairstyle(Random.Range(0, bodyPartsContainer.getHairstylesCount(true)), true);
            GameObject hairGO = (GameObject) Instantiate(originalHairGO);
            hairGO.transform.parent = head;
            hairGO.transform.localPosition = Vector3.zero;
            hairGO.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);

            var customColors = spawnedPeep.AddComponent<CustomColors>();
            Color[] colors = new Color[3];
            var hairstyleGo = hairGO.GetComponent<HairStyleColorPalette>();
            if (hairstyleGo != null)
            {
                // If the hairstyle has no palette, colors[0] keeps its default value.
                colors[0] = hairstyleGo.getRandomColor(new System.Random());
            }

            colors[1] = skinColorPalette.getRandomColor();
            colors[2] = Utility.RandomSaturatedColor();
            customColors.setColors(colors, false);
        }

        var animator = spawnedPeep.GetComponent<Animator>();
        // Rebind makes the Animator bind to the rebuilt hierarchy before the walking speed is set.
        animator.Rebind();
        animator.SetFloat(Person.animationParamWalkingSpeed, 0.25f);
    }
}
