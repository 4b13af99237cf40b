/*
 * Floating label showing a tracked ride's duration and ratings at a world point, kept 30 px above
 * its projection. Awake deactivates it, so Start, and with it the reparenting onto the world
 * overlay, runs only once setTrackedRide or floatAwaySlow activates it. floatAwaySlow fades it in,
 * holds it at least 2 s and until the mouse leaves it, then fades out and destroys it. The static
 * flag signals that such a label is up. It is set in Awake, cleared when the fade-out begins or on
 * destruction, and cleared by reset().
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI    {
	
public class TrackedRideStatsLabel : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI text;
	
	[System.NonSerialized] public Vector3 screenOffset = Vector3.up * 30f;
	
	[System.NonSerialized] public Vector3 worldPosition;

	private CanvasGroup canvasGroup;
	
	/// <summary>
	/// Static, so it is shared by every label.
	/// </summary>
	public static bool openTrackedRideStatsLabelExists { get; private set; }

	private RectTransform rectTransform;

	public static void reset()
	{
		openTrackedRideStatsLabelExists = false;
	}
	
	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
		gameObject.SetActive(false);
		openTrackedRideStatsLabelExists = true;
	}

	private void OnDestroy()
	{
		openTrackedRideStatsLabelExists = false;
	}

	private void Start()
	{
		rectTransform.SetParent(UIWorldOverlayController.Instance.transform, false);

		updatePosition();
	}

	private void LateUpdate()
	{
		updatePosition();
	}

	public void floatAwaySlow()
	{
		gameObject.SetActive(true);

		// Restarting cancels an earlier run, so a repeated call begins again from the fade-in.
		StopAllCoroutines();
		StartCoroutine(animateSlow());
	}
	
	private IEnumerator animateSlow()
	{
		// fade in

		float t = 0f;

		while (t < 1f)
		{
			// A rate of 15 per second fades in over about 0.07 s.
			t += (Time.unscaledDeltaTime * 15f);

			canvasGroup.alpha = Mathfx.Coserp(0f, 1f, t);

			yield return null;
		}

		// wait for mouse to not hover

		yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(2f));

		// While the mouse is over the label it stays fully visible.
		while (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition))
		{
			yield return null;
		}

		// Cleared before the fade-out, so a fading label no longer counts as open.
		openTrackedRideStatsLabelExists = false;

		// fade out

		t = 0f;

		while (t < 1f)
		{
			// Rate 8 per second: about 0.125 s.
			t += Time.unscaledDeltaTime * 8f;

			canvasGroup.alpha = Mathfx.Coserp(1f, 0f, t);

			yield return null;
		}

		Destroy(gameObject);
	}

	private void updatePosition()
	{
		Vector3 screenPos = UnityEngine.Camera.main.WorldToScreenPoint(this.worldPosition) + screenOffset;
		// Scales down the camera-distance z that WorldToScreenPoint returns.
		screenPos.z /= 100f;
		rectTransform.position = screenPos;
		rectTransform.ForceUpdateRectTransforms();
		// Draws the label above its siblings in the overlay.
		rectTransform.SetAsLastSibling();
	}

	public void setTrackedRide(TrackedRide trackedRide)
	{
		gameObject.SetActive(true);
		
		string stats = "";

		// The duration is rounded to a whole number before formatting.
		stats += I18N.GetString("<b>Duration:</b> {0}",  TextUtility.formatTime(Mathf.RoundToInt(trackedRide.getDurationForUI())));

		stats += "\n" + I18N.GetString("<b>Excitement:</b> {0}", TextUtility.formatExcitementRating(trackedRide.getExcitementRatingForUI()));
		stats += "\n" + I18N.GetString("<b>Intensity:</b> {0}", TextUtility.formatIntensityRating(trackedRide.getIntensityRatingForUI(), true));
		stats += "\n" + I18N.GetString("<b>Nausea:</b> {0}", TextUtility.formatNauseaRating(trackedRide.getNauseaRatingForUI(), true));
		this.text.text = stats;
		
		updatePosition();
	}

}

}
