/*
 * Drives the loading screen. Half a second after start it launches coroutines that advance the
 * global shader times for the text and wave effects and move the raptor image in from an offset
 * while scaling it up. When the raptor arrives, or when a key is pressed, the screen switches to
 * its final look and readyToLoad becomes true. fadeOut later plays a wipe and sets fadedOut when
 * it ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenAnimator : MonoBehaviour
{
	public Vector3 raptorLocalOffset;

	public float raptorAnimationDuration;

	public float raptorAnimationDelay;

	public RectTransform raptorImageTransform;

	public Image wavesImage;

	public Image textAnimatedImage;

	public Image textWaveEffectImage;

	public CanvasGroup loadingStatusCanvasGroup;

	public TMP_Text loadingStatusText;

	private Vector3 startPosition;

	private Vector3 endPosition;

	private float textTime;

	private float waveTime;

	private bool wave = false;

	private bool skippedAnimation = false;

	private Coroutine raptorAnimationCoroutine = null;

	/// <summary>
	/// True once the animation has finished or was skipped; both paths set the same flag.
	/// </summary>
	public bool readyToLoad => skippedAnimation;

	public bool fadedOut { get; private set; }

	private void Awake()
	{
		// The position from the scene layout is the end point; the raptor starts at that point
		// plus the offset and stays hidden until its delay has passed.
		endPosition = raptorImageTransform.localPosition;
		startPosition = raptorImageTransform.localPosition + raptorLocalOffset;
		raptorImageTransform.gameObject.SetActive(value: false);
		raptorImageTransform.localPosition = startPosition;
		Shader.SetGlobalFloat("_WaveTime", 0f);
		Shader.SetGlobalFloat("_WipeTime", 0f);
		Shader.SetGlobalFloat("_TextTime", 0f);
		wavesImage.gameObject.SetActive(value: false);
		textAnimatedImage.gameObject.SetActive(value: true);
		textWaveEffectImage.gameObject.SetActive(value: false);
		loadingStatusCanvasGroup.alpha = 0f;
	}

	private IEnumerator Start()
	{
		yield return new WaitForSecondsRealtime(0.5f);
		StartCoroutine(animateText());
		StartCoroutine(animateWave());
		raptorAnimationCoroutine = StartCoroutine(animateRaptor());
	}

	/// <summary>
	/// Shader globals persist after this object is gone, so the wipe and text times are put back to
	/// zero here.
	/// </summary>
	private void OnDestroy()
	{
		Shader.SetGlobalFloat("_WipeTime", 0f);
		Shader.SetGlobalFloat("_TextTime", 0f);
	}

	private void Update()
	{
		// Skipping shows the final layout at once and stops the raptor coroutine if it has been
		// started.
		if (!skippedAnimation && Input.anyKeyDown)
		{
			skippedAnimation = true;
			loadingStatusCanvasGroup.alpha = 1f;
			raptorImageTransform.gameObject.SetActive(value: true);
			wavesImage.gameObject.SetActive(value: true);
			textAnimatedImage.gameObject.SetActive(value: false);
			textWaveEffectImage.gameObject.SetActive(value: true);
			raptorImageTransform.localPosition = endPosition;
			raptorImageTransform.localScale = Vector3.one;
			wave = true;
			waveTime = 100f;
			if (raptorAnimationCoroutine != null)
			{
				StopCoroutine(raptorAnimationCoroutine);
				raptorAnimationCoroutine = null;
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawLine(raptorImageTransform.position, raptorImageTransform.parent.transform.TransformPoint(raptorImageTransform.localPosition + raptorLocalOffset));
	}

	private IEnumerator animateText()
	{
		while (!skippedAnimation)
		{
			textTime += Time.unscaledDeltaTime;
			Shader.SetGlobalFloat("_TextTime", textTime);
			yield return null;
		}
		textTime = 1000f;
		Shader.SetGlobalFloat("_TextTime", textTime);
	}

	private IEnumerator animateWave()
	{
		// Waits until the wave flag is set by the raptor finishing or by a skip, then advances the
		// wave time indefinitely in unscaled time.
		while (!wave)
		{
			yield return null;
		}
		while (true)
		{
			waveTime += Time.unscaledDeltaTime;
			Shader.SetGlobalFloat("_WaveTime", waveTime);
			yield return null;
		}
	}

	private IEnumerator animateRaptor()
	{
		float remainingDelay = raptorAnimationDelay;
		while (remainingDelay > 0f)
		{
			remainingDelay -= Time.unscaledDeltaTime;
			yield return null;
		}
		raptorImageTransform.gameObject.SetActive(value: true);
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / raptorAnimationDuration);
			// Ease-out curve: at t 0.5 the position has covered 75 percent of the way, while the
			// scale grows linearly from 0 to 1.
			float easedT = 1f - (1f - t) * (1f - t);
			raptorImageTransform.localPosition = Vector3.Lerp(startPosition, endPosition, easedT);
			raptorImageTransform.localScale = Vector3.one * t;
			yield return null;
		}
		wavesImage.gameObject.SetActive(value: true);
		textAnimatedImage.gameObject.SetActive(value: false);
		textWaveEffectImage.gameObject.SetActive(value: true);
		wave = true;
		// Setting this flag also ends the text coroutine and makes readyToLoad true, so a later
		// key press does nothing.
		skippedAnimation = true;
		t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 0.5f);
			loadingStatusCanvasGroup.alpha = t;
			yield return null;
		}
	}

	public void setLoadingStatusText(string loadingStatusText)
	{
		this.loadingStatusText.text = loadingStatusText;
	}

	public string getLoadingStatusText()
	{
		return loadingStatusText.text;
	}

	public void fadeOut()
	{
		StartCoroutine(fadeOutAnim());
	}

	private IEnumerator fadeOutAnim()
	{
		float t = 0f;
		while (t < 1f)
		{
			// Unlike the other animations this uses scaled delta time, so its 0.2 second length
			// follows the time scale; the wipe value is squared, giving 0.25 halfway.
			t = Mathf.Clamp01(t + Time.deltaTime / 0.2f);
			Shader.SetGlobalFloat("_WipeTime", t * t);
			loadingStatusCanvasGroup.alpha = 1f - t;
			yield return null;
		}
		fadedOut = true;
	}
}
