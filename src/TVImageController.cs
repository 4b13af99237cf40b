/*
 * Grabs small square copies of the camera's rendered image and cycles them on a shared TV screen
 * material. The component is added to the camera's GameObject on first access to Instance, so
 * Unity calls OnPostRender after each camera render. Update counts down, and OnPostRender captures
 * a frame when the count goes below zero, keeping up to four textures and then overwriting them in
 * turn. The coroutine shows each captured texture for ten seconds, fading the screen in from black
 * the first time images are there.
 */
using UnityEngine;
using System.Collections.Generic;

public class TVImageController : MonoBehaviour
{
    private const int capturedImagesCount = 4;
    private const int capturedImageCycleDuration = 10;

    /// <summary>
    /// Up to capturedImagesCount textures, owned by this component and released in OnDestroy.
    /// </summary>
    private List<RenderTexture> capturedTVImages = new List<RenderTexture>();

    private static TVImageController __instance;

    public static TVImageController Instance
    {
        get
        {
            if (__instance == null)
            {
                // Adding the component to the camera object is what makes OnPostRender fire here.
                __instance = GameController.Instance.cameraController.gameObject.AddComponent<TVImageController>();
            }

            return __instance;
        }
    }

    private bool tvsAreOn = false;
    private bool hasImages = false;

    private Vector2 tvNoiseOffset;

    public TVImageController()
    {
    }

    private Color screenEmissionColor = new Color(0.75f, 0.75f, 0.75f);

    public Material tvImageMaterialInstance { get; private set; }
    public Material tvImageBrokenMaterialInstance { get; private set; }


    private bool isSetup = false;
    /// <summary>
    /// Only records that it has run; repeated calls return at once.
    /// </summary>
    public void setup() {
        if (isSetup) {
            return;
        }

        isSetup = true;
    }


    private void Awake()
    {
        // Material copies keep the color changes away from the shared assets; the screen starts
        // black with no emission until the coroutine fades it in.
        tvImageMaterialInstance = Object.Instantiate<Material>(ScriptableSingleton<AssetManager>.Instance.tvImageMaterial);
        tvImageMaterialInstance.color = Color.black;
        tvImageMaterialInstance.SetColor("_EmissionColor", Color.black);

        tvImageBrokenMaterialInstance =
            Object.Instantiate<Material>(
                ScriptableSingleton<AssetManager>.Instance.tvImageBrokenMaterial);


	    copyAreaMaterial = Instantiate<Material>(ScriptableSingleton<AssetManager>.Instance.simpleBlitMaterial);
    }


    private void Start()
    {
        // The first capture happens after about ten seconds; later ones are spaced by the longer
        // delay set in OnPostRender.
        nextCaptureCountdown = capturedImageCycleDuration;

        StartCoroutine(cycleTVImages());
    }

    private void Update()
    {
        // A random offset on the detail map every frame makes the screen noise move.
        tvNoiseOffset.x = Random.value;
        tvImageMaterialInstance.SetTextureOffset("_DetailAlbedoMap", tvNoiseOffset);
        tvImageBrokenMaterialInstance.SetTextureOffset("_MainTex", new Vector2(Random.value, Random.value));

        nextCaptureCountdown -= Time.deltaTime;
    }

    private int nextImageIndex = -1;

    private float nextCaptureCountdown = 0f;
    private void OnPostRender()
    {
        if (nextCaptureCountdown < 0)
        {
            // After each capture the next one is 40 seconds away, four times the display time of
            // one image.
            nextCaptureCountdown = 4 * capturedImageCycleDuration;

            RenderTexture tvTexture;
            if (capturedTVImages.Count < capturedImagesCount)
            {
                tvTexture = createNewTVTexture();
                capturedTVImages.Add(tvTexture);
            }
            else
            {
                //reuse first added image
                nextImageIndex = (nextImageIndex + 1) % capturedTVImages.Count;
                tvTexture = capturedTVImages[nextImageIndex];

                //handle change of screen resolution:
                Vector2Int newSize = getImageSize();
                // After a resolution change the old texture's size no longer matches, so it is
                // released and replaced at the same index to keep the order.
                if (tvTexture.width != newSize.x || tvTexture.height != newSize.y)
                {
                    tvTexture.Release();
                    capturedTVImages.RemoveAt(nextImageIndex);
                    tvTexture = createNewTVTexture();
                    capturedTVImages.Insert(nextImageIndex, tvTexture);
                }
            }

            if (!tvTexture.IsCreated())
                tvTexture.Create();

            // RenderTexture.active holds the camera's just-rendered image at this point; the blit
            // scales it down into the small texture.
            Graphics.Blit(RenderTexture.active, tvTexture, copyAreaMaterial);
            hasImages = true;
        }
    }

    private void OnDestroy()
    {
        foreach (var tex in capturedTVImages)
        {
            tex.Release();
        }

        capturedTVImages.Clear();
        Destroy(copyAreaMaterial);
        // Clearing the static lets the next Instance access add a new component instead of
        // returning a destroyed one.
        __instance = null;
    }


	private Material copyAreaMaterial;
    //a scale factor such that the resulting image has 1/8th of the base resolution
    //on each axis
    const float imageScale = 0.125f;

    //dynamically calculate the scaling when taking a TV Image based on the current Size
    private Vector2Int getImageSize()
    {
	    //Taking the same scaling for width and height *should* give a resolution suitable in all
	    //situations - regardless of game resolution being 16/9 or max screen size of 21/9
        int sideLength = Mathf.Min(Mathf.CeilToInt(Screen.width * imageScale),Mathf.CeilToInt(Screen.height * imageScale));

        return new Vector2Int(sideLength,sideLength);
    }

    private RenderTexture createNewTVTexture()
    {
        Vector2Int imageSize = getImageSize();
        // No depth buffer is needed because the texture is only a blit target.
        return new RenderTexture(imageSize.x, imageSize.y, 0, RenderTextureFormat.Default, RenderTextureReadWrite.sRGB);
    }

    private System.Collections.IEnumerator cycleTVImages()
    {
        while (true)
        {
            // Loops until images exist; before the fade-in it sets only the first image and breaks
            // out.
            for (int i = 0; i < capturedTVImages.Count && hasImages; i++)
            {
                tvImageMaterialInstance.mainTexture = capturedTVImages[i];
                tvImageMaterialInstance.SetTexture("_EmissionMap", capturedTVImages[i]);

                if (!tvsAreOn)
                {
                    break;
                }

                yield return new WaitForSeconds(capturedImageCycleDuration);
            }

            if (!tvsAreOn && hasImages)
            {
                float t = 0;
                // t grows by the frame time, so the fade from black to full color takes about one
                // second.
                while (t < 1f)
                {
                    t = Mathf.Clamp01(t + Time.deltaTime);
                    tvImageMaterialInstance.color = Color.Lerp(Color.black, Color.white, t);
                    tvImageMaterialInstance.SetColor("_EmissionColor", Color.Lerp(Color.black, screenEmissionColor, t));
                    yield return null;
                }

                tvsAreOn = true;
                //wait until next capture
                yield return new WaitForSeconds(capturedImageCycleDuration);
            }

            // Waiting one frame keeps the endless loop from blocking while no images exist.
            yield return null;
        }
    }
}
