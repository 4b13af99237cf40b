/*
 * Shows randomly assembled guests walking across the bottom of the loading screen. Start creates a
 * screen-sized temporary render texture that the peep camera draws into and the RawImage displays,
 * and OnDestroy returns it. When the base entrance animation finishes, animateIn starts
 * spawnPeeps, which adds a new peep about every two real-time seconds. Each peep then runs its own
 * animatePeep coroutine, which slides it along local Z and destroys it once it passes the finish
 * point.
 */
using System.Collections;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenAnimationController : LoadingScreen
{

    public Material peepMaterial;
    public GameObject peepRootGO;
    public Camera peepCamera;
    public RawImage peepImage;

    private RenderTexture peepRenderTexture;

    protected override void Start()
    {
        base.Start();

        // Uses four-sample antialiasing and no depth buffer. The size is read from the screen once
        // at Start, so a later resolution change keeps the old size.
        peepRenderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 4);
        peepRenderTexture.name = "LoadingScreenAnimationController";
        peepImage.texture = peepRenderTexture;
        peepCamera.targetTexture = peepRenderTexture;
    }

    private void OnDestroy()
    {
        // Temporary textures go back to Unity's pool through ReleaseTemporary rather than being
        // destroyed.
        RenderTexture.ReleaseTemporary(peepRenderTexture);
    }

    public override IEnumerator animateIn()
    {
        yield return base.animateIn();
        StartCoroutine(spawnPeeps());
    }

    private IEnumerator spawnPeeps()
    {
        float loadingStartTime = Time.realtimeSinceStartup;

        while (true)
        {
            // loadingStartTime acts as the next spawn time. Once it is reached, a peep is added
            // and the time moves 2 s ahead; until then the loop sleeps 1 s of real time. Example:
            // spawn at t=0, next due at 2; checks at about 1 (wait) and 2 (spawn). Each peep gets
            // its own spawn time.
            if (Time.realtimeSinceStartup - loadingStartTime >= 0f)
            {
                addPeep(loadingStartTime);
                loadingStartTime += 2f;
            }
            else
            {
                yield return new WaitForSecondsRealtime(1f);
            }
        }
    }

    private void addPeep(float loadingStartTime)
    {
        var peepObject = spawnPeep();
        StartCoroutine(animatePeep(peepObject, loadingStartTime));
    }

    private IEnumerator animatePeep(GameObject peepObject, float loadingStartTime)
    {
        peepObject.transform.parent = transform;
        peepObject.transform.forward = Vector3.forward;

        // The bottom-left and bottom-right screen corners are projected 10 units in front of the
        // camera and pushed 0.2 units further out along Z. Below, only the end point's Z is used,
        // as the finish line.
        var startPosition = peepCamera.ScreenToWorldPoint(new Vector3(0f, 0f, 10f)) - new Vector3(0f, 0f, 0.2f);
        var endPosition = peepCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 10f)) + new Vector3(0f, 0f, 0.2f);
        bool running = true;
        while (running)
        {
            // Position depends only on real time since spawn, at 0.3 units per second along
            // forward, so frame rate does not change the walking pace.
            peepObject.transform.localPosition = startPosition + 0.3f * (Time.realtimeSinceStartup - loadingStartTime) * Vector3.forward;
            if (peepObject.transform.localPosition.z > endPosition.z)
            {
                running = false;
                UnityEngine.Object.Destroy(peepObject);
            }

            yield return null;
        }
    }

    private GameObject spawnPeep()
    {
        // The template is cloned and the clone activated, so the template itself may stay
        // inactive.
        var peepGO = Instantiate(peepRootGO);
        peepGO.SetActive(true);

        var chosenBodyPart =
            ScriptableSingleton<AssetManager>.Instance.maleGuestBodyparts;
            
        // The integer Random.Range excludes its max, so this is an even pick between the male and
        // female body-part sets.
        if (Random.Range(0, 2) == 0)
            chosenBodyPart = ScriptableSingleton<AssetManager>.Instance.femaleGuestBodyparts;

        var animator = peepGO.GetComponent<Animator>();
        animator.fireEvents = false;

        var head = Random.Range(0, chosenBodyPart.getHeadsCount(true));
        var torso = Random.Range(0, chosenBodyPart.getTorsosCount(true));
        var legs = Random.Range(0, chosenBodyPart.getLegsCount(true));
        PersonStitcher.stitch(peepGO, chosenBodyPart, head, torso, legs);

        var hairSlot = peepGO.transform.FindRecursive("HeadJ");
        // Every joint except HeadJ is collapsed, and HeadJ stays exposed so the hair can still be
        // parented to it below.
        AnimatorUtility.OptimizeTransformHierarchy(peepGO, new []{hairSlot.name});
            
        GameObject hairPrefab =
            chosenBodyPart.getHairstyle(Random.Range(0, chosenBodyPart.getHairstylesCount(true)), true);
        GameObject hairGO = Instantiate(hairPrefab);

        hairGO.transform.parent = hairSlot;
        hairGO.transform.localPosition = Vector3.zero;
        hairGO.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);

        // Rebind makes the Animator bind to the stitched and optimized hierarchy before the
        // walking speed parameter is set.
        animator.Rebind();
        animator.SetFloat(Person.animationParamWalkingSpeed, 0.25f);

        Utility.turnIntoMaterial(peepGO.transform, peepMaterial);

        return peepGO;
    }

}
