/*
 * Text label with an edge arrow that follows a world point. Awake registers each tooltip with
 * WorldTooltipController, places it under the controller's tooltip container and starts it
 * inactive. Every LateUpdate projects the point to the screen, applies the offsets and records
 * depth, which the controller uses to order tooltips. show, hide and kill run scale coroutines
 * whose flags let a show interrupt a hide and the reverse, and ignore repeats.
 * WorldTooltipController.Instance must exist before any tooltip wakes.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI    {
	
public class WorldTooltip : MonoBehaviour
{
	public UIEdgeArrow edgeArrow;
	
	public TextMeshProUGUI tooltipText;
	
	public bool collapsible { get; private set; }
	
	public bool clampToScreenBounds { get; set; }
	
	/// <summary>
	/// Offset applied to the final position on screen
	/// </summary>
	public Vector3 screenOffset { get; set; }
	
	/// <summary>
	/// Offset of the arrow
	/// </summary>
	public Vector3 arrowScreenOffset { get; set; }
	
	public Vector3 worldPosition { get; private set; }

	/// <summary>
	/// Negative camera distance: a point 50 units away gives -50. The controller sorts ascending,
	/// so nearer tooltips end up later and draw on top.
	/// </summary>
	public float depth { get; private set; }

	protected RectTransform rectTransform { get; private set; }

	/// <summary>
	/// True while a show or hide animation runs.
	/// </summary>
	protected bool isAnimating;
	
	private bool showAnimationRunning;
	private bool hideAnimationRunning;

	protected Vector3 targetScale = Vector3.one;

	protected virtual void Awake()
	{
		// Default: 20 px above the projected point.
		screenOffset = Vector3.up * 20f;

		rectTransform = GetComponent<RectTransform>();
		
		// Stays inactive until shown, so no LateUpdate positioning happens before then.
		gameObject.SetActive(false);

		WorldTooltipController.Instance.add(this);
		
		rectTransform.SetParent(WorldTooltipController.Instance.tooltipsRectTransform, false);
	}

	protected virtual void Start()
	{
	}

	protected virtual void LateUpdate()
	{
		updatePosition();
	}

	protected virtual void OnDestroy()
	{
		// While the game quits, deregistering is skipped.
		if (GameController.Instance != null && GameController.Instance.isQuittingGame)
			return;
		
		WorldTooltipController.Instance.remove(this);
	}

	private void updatePosition()
	{
		Vector3 rawScreenPos = UnityEngine.Camera.main.WorldToScreenPoint(worldPosition);
		
		// Only converting z to a working negative depth. The mouse arrow is placed behind UI and articy visualization overlays by [x/100] but needs to be
		// placed in front of dynamic elements like dynamic decals to not visually bounce.
		rawScreenPos.z /= 100f;
		
		rectTransform.position = rawScreenPos + screenOffset;

		if (clampToScreenBounds)
			rectTransform.ClampToScreenBounds();

		// The arrow gets the raw projected point plus its own offset, not screenOffset, so it
		// keeps pointing at the object while the box sits above it.
		edgeArrow.setPointTo(rawScreenPos + arrowScreenOffset);

		float distanceToCamera = (worldPosition - UnityEngine.Camera.main.transform.position).magnitude;
		depth = -distanceToCamera;
	}

	/// <summary>
	/// Only stores the values; the position follows at the next LateUpdate or show.
	/// </summary>
	public void setData(Vector3 worldPosition, string text)
	{
		this.worldPosition = worldPosition;
		this.tooltipText.text = text;
	}

	public void setCollapsible(bool collapsible)
	{
		this.collapsible = collapsible;

		// Registration decides whether the controller's mouse-proximity picking can show and hide
		// this tooltip.
		if (collapsible)
			WorldTooltipController.Instance.addCollapsible(this);
		else
			WorldTooltipController.Instance.removeCollapsible(this);
	}

	/// <summary>
	/// Plays the show animation
	/// </summary>
	public void show()
	{
		// Already visible or already showing means nothing to do, unless a hide is running, which
		// this then reverses.
		if (!hideAnimationRunning && (showAnimationRunning || gameObject.activeSelf))
		{
			Debug.Log("huh " + hideAnimationRunning.ToString() + " / " + showAnimationRunning.ToString());
			
			return;
		}
		
		gameObject.SetActive(true);

		StopAllCoroutines();
		
		StartCoroutine(animateShow());
	}

	/// <summary>
	/// Shows the tooltip instantly without an animation
	/// </summary>
	public void showInstantly()
	{
		isAnimating = false;
		showAnimationRunning = false;
		hideAnimationRunning = false;
		
		StopAllCoroutines();
		
		rectTransform.localScale = targetScale;
		gameObject.SetActive(true);
		
		updatePosition();
	}

	/// <summary>
	/// Hides the tooltip using an animation
	/// </summary>
	public void hide()
	{
		// Already hidden or already hiding is ignored, unless a show is running.
		if (!showAnimationRunning && (hideAnimationRunning || !gameObject.activeSelf))
			return;
		
		// With an inactive parent no coroutine can start, so it is deactivated directly.
		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
			return;
		}
		
		StopAllCoroutines();
		
		StartCoroutine(animateHide());
	}

	/// <summary>
	/// Kills the tooltip using an animation and then destroys itself
	/// </summary>
	public void kill()
	{
		// Same reason: an inactive object can't run the hide animation, so it is destroyed at
		// once.
		if (!gameObject.activeInHierarchy)
		{
			Destroy(gameObject);
			return;
		}
		
		StopAllCoroutines();
		
		StartCoroutine(animateHide(true));
	}
	
	private IEnumerator animateShow()
	{
		showAnimationRunning = true;
		hideAnimationRunning = false;
		isAnimating = true;
		
		// Positions it before the first frame so it doesn't appear at a stale spot.
		updatePosition();
		
		// Starts with zero width, and the scale grows from there.
		Vector3 scaleFrom = new Vector3(0, 1, 0);
		
		float t = 0f;

		while (t < 1f)
		{
			// 5 per second gives about 0.2 s. Clamp01 lets t land exactly on 1, so the loop ends.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);

			rectTransform.localScale = Mathfx.Berp(scaleFrom, targetScale, t);

			yield return null;
		}

		rectTransform.localScale = targetScale;
		isAnimating = false;
		showAnimationRunning = false;
	}

	private IEnumerator animateHide(bool kill=false)
	{
		showAnimationRunning = false;
		hideAnimationRunning = true;
		isAnimating = true;

		// Shrinks from the current scale, so a hide that interrupts a show continues smoothly.
		Vector3 scaleFrom = rectTransform.localScale;
		Vector3 scaleTo = new Vector3(0, 1, 0);

		float t = 0f;

		while (t < 1f)
		{
			// Twice as fast as showing: about 0.1 s.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10f);

			rectTransform.localScale = Vector3.Lerp(scaleFrom, scaleTo, t);

			yield return null;
		}

		if (kill)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
		isAnimating = false;
		hideAnimationRunning = false;
	}

	public void setColor(Color color)
	{
		edgeArrow.setColor(color);
	}
}

}
