/*
 * Single tooltip panel shared by the UI that shows either text or content built by a callback next
 * to the mouse. A show waits 0.5 s unless the panel is already visible or the show is instant,
 * fades in, stays for a keep-open time, then hides through a short delay and a fade-out, all on
 * unscaled time. isShowing and isHiding stop repeated calls from restarting an animation already
 * under way, and each new show or hide stops every running coroutine first. Update keeps the panel
 * at the mouse plus offset, pushed back inside the screen edges.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UITooltipController : MonoBehaviour
	{
		public delegate Transform InstantiateTooltipContent();

		[SerializeField] private Image background;

		/// <summary>
		/// These styles are static. Awake fills the default from the panel's starting colors, and
		/// every show resets to it, so setStyle with another style must come after showTooltip.
		/// </summary>
		public static readonly TooltipStyle styleDefault = new TooltipStyle();
		public static readonly TooltipStyle styleError = new TooltipStyle();

		private static readonly Vector3 defaultOffset = new Vector3(15, -15);
		/// <summary>
		/// Times in seconds: the wait before first appearing, the base time kept open, and the wait
		/// before fading out.
		/// </summary>
		private const float delayAppear = 0.5f;
		private const float delayKeepOpen = 4f;
		private const float delayDisappear = 0.15f;

		public static UITooltipController Instance;

		private TextMeshProUGUI tooltipText;
		private CanvasGroup canvasGroup;

		private RectTransform rectTransform;
		private RectTransform content;

		/// <summary>
		/// isActive means the appear delay is over and the panel is on screen; isShowing means
		/// animateShow is waiting or fading in; isHiding means animateHide is running.
		/// </summary>
		private bool isActive;
		private bool isHiding;
		private bool isShowing;

		private Transform contentInstance;
		private Vector3 offset;

		private void Awake()
		{
			if (UITooltipController.Instance != null)
				Debug.LogError("There already is an existing UITooltipController instance!");

			UITooltipController.Instance = this;
			
			this.tooltipText = this.GetComponentInChildren<TextMeshProUGUI>();
			this.canvasGroup = this.GetComponent<CanvasGroup>();
			this.rectTransform = this.GetComponent<RectTransform>();
			this.content = this.transform.GetChild(0).GetComponent<RectTransform>();
			// Starts inactive and fully transparent until the first showTooltip.
			this.gameObject.SetActive(false);
			this.canvasGroup.alpha = 0;

			styleDefault.textColor = tooltipText.color;
			styleDefault.backgroundColor = background.color;

			styleError.textColor = Color.white;
			styleError.backgroundColor = new Color(0.87f, 0.33f, 0.23f, 0.94f);
		}

		private void Update()
		{
			if (!isActive)
				return;

			// OFFSET
			Vector2 pos = Input.mousePosition + offset - this.rectTransform.position; // starting position relative to the tooltip location

			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corner 1
			// gives the left and top edges and corner 3 the right and bottom. If the left edge is
			// at x 100 and pos.x is -150, the edge would land at -50, so pos.x becomes -100 and
			// the edge rests at 0.
			Vector3[] contentCorners = new Vector3[4];
			content.GetWorldCorners(contentCorners);

			// check for screen bounds
			// BL
			if (contentCorners[1].x + pos.x < 0)
				pos.x = 0 - contentCorners[1].x;
			if (contentCorners[3].y + pos.y < 0)
				pos.y = 0 - contentCorners[3].y;

			// TR
			if (contentCorners[3].x + pos.x > Screen.width)
				pos.x = Screen.width - contentCorners[3].x;
			if (contentCorners[1].y + pos.y > Screen.height)
				pos.y = Screen.height - contentCorners[1].y;

			// ForceUpdateRectTransforms makes the moved rect current at once rather than waiting
			// for the next layout pass.
			this.rectTransform.position += new Vector3(pos.x, pos.y);
			this.rectTransform.ForceUpdateRectTransforms();
		}

		public void showTooltip(UITooltip rootTooltip)
		{
			var builder = new StringBuilder();
			// Every UITooltip on the hovered object is read. Enabled ones with text are joined
			// with a blank line between them, so "A" and "B" give "A\n\nB\n".
			UITooltip[] tooltips = rootTooltip.GetComponents<UITooltip>();
			foreach (var tooltip in tooltips)
			{
				string tooltipText = tooltip.getDisplayText();
				if (tooltip.enabled && !string.IsNullOrEmpty(tooltipText))
				{
					if(builder.Length > 0)
						builder.AppendLine();
					builder.AppendLine(tooltipText);
				}
			}
			
			this.showTooltip(builder.ToString());
		}

		public void showTooltip(string text, bool instantly = false, float keepOpenTime = delayKeepOpen, Vector2? offset = null)
		{
			if (string.IsNullOrEmpty(text))
				return;

			// A null offset falls back to 15 right and 15 down from the pointer.
			this.offset = offset != null ? new Vector3(offset.Value.x, offset.Value.y) : defaultOffset;

			// Switching to text recycles any custom content left from an earlier show and
			// re-enables the text object.
			this.setContentType(true);
			this.tooltipText.text = TextUtility.replaceKeyTokens(text);
			this.setStyle(styleDefault);

			// Text, offset and style change at once, but a new show starts only when none is under
			// way. Starting one cancels a running hide, and since isActive is still set during a
			// fade-out, hovering again brings the tooltip back without the appear delay.
			if (!isShowing)
			{
				this.isHiding = false;
				StopAllCoroutines();
				this.gameObject.SetActive(true);
				this.StartCoroutine(this.animateShow(instantly, keepOpenTime));
			}
		}

		public void showTooltip(InstantiateTooltipContent contentInstantiator, bool instantly = false, float keepOpenTime = delayKeepOpen, Vector2? offset = null)
		{
			if (contentInstantiator == null)
				return;

			this.offset = offset != null ? new Vector3(offset.Value.x, offset.Value.y) : defaultOffset;
			this.setStyle(styleDefault);

			// While a show is under way only offset and style change here; the instantiator is
			// used only when a new show starts.
			if (!isShowing)
			{
				this.isHiding = false;
				StopAllCoroutines();
				this.gameObject.SetActive(true);
				this.StartCoroutine(this.animateShow(instantly, keepOpenTime, contentInstantiator));
			}
		}

		public void hideTooltip()
		{
			// There is nothing to hide while the panel is inactive, and a hide that is already
			// running is left alone.
			if (!this.gameObject.activeSelf)
				return;

			if (!this.isHiding)
			{
				// Clearing isShowing lets the next showTooltip start again, and StopAllCoroutines
				// cancels a pending appear delay or keep-open wait.
				isShowing = false;
				StopAllCoroutines();
				this.StartCoroutine(this.animateHide());
			}
		}

		public void setStyle(TooltipStyle style)
		{
			this.tooltipText.color = style.textColor;
			this.background.color = style.backgroundColor;
		}

		private IEnumerator animateShow(bool instantly, float keepOpenTime = 4f, InstantiateTooltipContent contentInstantiator = null)
		{
			isShowing = true;

			// give a small delay to display the window
			if (!this.isActive && !instantly)
				yield return new WaitForSecondsRealtime(delayAppear);

			if (contentInstantiator != null)
			{
				setContentType(false);
				contentInstance = contentInstantiator();
				contentInstance.SetParent(this.content, false);
				// Custom content stays twice as long, 8 s for the default of 4.
				keepOpenTime *= 2;
			}
			else if (keepOpenTime > 0)
				keepOpenTime += tooltipText.text.Length / 35.0f; //adapt display time to message length

			this.isActive = true;

			// skip first frame since after the delay at least a second frame has passed
			yield return null;

			float t = 0;

			// t grows by three times the frame time, so the fade-in lasts about a third of a
			// second, and lerping from the current alpha by a growing t speeds it up towards the
			// end.
			while (t < 1.0f)
			{
				t += Time.unscaledDeltaTime * 3;

				this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 1, t);

				yield return null;
			}

			this.canvasGroup.alpha = 1;

			// From here on a new showTooltip call restarts the show; otherwise the remaining wait
			// ends in hideTooltip.
			this.isShowing = false;

			yield return new WaitForSecondsRealtime(keepOpenTime);
			this.hideTooltip();
		}

		private IEnumerator animateHide()
		{
			this.isHiding = true;

			yield return new WaitForSecondsRealtime(delayDisappear);

			float t = 0;

			while (t < 1.0f)
			{
				// After the 0.15 s delay the fade-out takes about 0.2 s; the panel is then
				// deactivated and any custom content recycled.
				t += Time.unscaledDeltaTime * 5;

				this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 0, t);
				yield return null;
			}

			this.canvasGroup.alpha = 0;

			this.isActive = false;
			this.gameObject.SetActive(isActive);

			//recycle gameobject
			if(contentInstance != null)
			{
				contentInstance.gameObject.Recycle();
				contentInstance = null;
			}
			
			this.isHiding = false;
		}
		
		/// <summary>
		/// true shows the text object and false hides it for custom content; both first recycle any
		/// previous custom content.
		/// </summary>
		private void setContentType(bool text)
		{
			if(contentInstance != null)
			{
				contentInstance.gameObject.Recycle();
				contentInstance = null;
			}
			tooltipText.gameObject.SetActive(text);
		}
	}
}
