/*
 * Shows a player's ping in one of two ways: as a marker at a world position, or, when that
 * position is off screen or behind the camera, as an arrow on a ring around the screen centre
 * pointing toward it. setNetworkState supplies the colour, the name and the NetworkState the ping
 * is removed from, and setWorldPosition supplies the target. LateUpdate counts down the lifetime,
 * which pauses while the arrow is hovered, starts the fade once it runs out and repositions the
 * display every frame. The marker and arrow are reparented to the world overlay, so both teardown
 * paths destroy them explicitly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class MultiplayerCursorPing : MonoBehaviour
	{
		[SerializeField] private float lifetime;
		[SerializeField] private float fadeOutDuration;
		[SerializeField] private AnimationCurve fadeOutCurve;
		[SerializeField] private CanvasGroup[] canvasGroups;

		[SerializeField] private Image pingIcon;
		[SerializeField] private TMP_Text nameText;

		[SerializeField] private RectTransform indicatorRectTransform;
		[SerializeField] private RectTransform indicatorImageRectTransform;
		[SerializeField] private float indicatorImageAnimationDuration;
		[SerializeField] private float indicatorImageSizeDeltaPercent;

		[SerializeField] private MultiplayerCursorPingDirectionArrow pingDirectionArrow;
		[SerializeField] private Image directionArrow;
		[SerializeField] private RectTransform directionArrowTransform;
		[SerializeField] private Image directionArrowBackground;
		[SerializeField] private RectTransform directionArrowBackgroundTransform;
		[SerializeField] private float directionArrowBackgroundAnimationDuration;
		[SerializeField] private AnimationCurve directionArrowBackgroundAnimation;
		[SerializeField] private float directionArrowBackgroundSizeDeltaPercent;

		private NetworkState networkState;
		public Color color { get; private set; }
		public Vector3 worldPosition { get; private set; }
		private bool fadingOut;

		private float indicatorImageInitialSize;

		private Color directionArrowBackgroundBaseColor;
		private float directionArrowBackgroundInitialSize;

		/// <summary>
		/// Reparenting detaches the marker and arrow from this object, so they are not destroyed
		/// along with it; the initial sizes recorded here are the base sizes of the pulse
		/// animations.
		/// </summary>
		protected virtual void Awake()
		{
			indicatorRectTransform.SetParent(UIWorldOverlayController.Instance.rectTransform, false);
			directionArrowTransform.SetParent(UIWorldOverlayController.Instance.rectTransform, false);
			
			this.indicatorImageInitialSize = Mathf.Max(indicatorImageRectTransform.sizeDelta.x, indicatorImageRectTransform.sizeDelta.y);
			this.directionArrowBackgroundBaseColor = directionArrowBackground.color;
			this.directionArrowBackgroundInitialSize = Mathf.Max(directionArrowTransform.sizeDelta.x, directionArrowTransform.sizeDelta.y);
			this.remainingLifetime = this.lifetime;
		}

		private void Start()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.uiMultiplayerPing.play2D();
		}

		/// <summary>
		/// When the object is destroyed by any path other than fadeOut, this still removes the ping
		/// and the detached marker and arrow; the null checks skip any that fadeOut has already
		/// destroyed.
		/// </summary>
		public void OnDestroy()
		{
			networkState.removeCursorPing(this);
			
			if (this.indicatorRectTransform != null)
			{
				Destroy(this.indicatorRectTransform.gameObject);
			}
			if (this.directionArrowTransform != null)
			{
				Destroy(this.directionArrowTransform.gameObject);
			}
		}

		protected virtual void LateUpdate()
		{
			if (pingDirectionArrow.isHovered() == false)
			{
				// Unscaled time keeps the countdown running at real speed however game time is
				// paused or sped up.
				this.remainingLifetime -= Time.unscaledDeltaTime;
			}
			if (this.remainingLifetime < 0 && !fadingOut)
			{
				animateFadeOut();
			}
			
			this.updatePosition();
		}

		private void updatePosition()
		{
			if(Camera.main == null)
				return;
			
			var vec3 = Camera.main.WorldToScreenPoint(this.worldPosition);

			// Any point outside the screen rectangle switches the display to the edge arrow. A
			// point behind the camera projects mirrored, so it is flipped about the screen centre
			// and always shown with the edge arrow.
			if (vec3.z < 0)
			{
				vec3.x = Screen.width - vec3.x;
				vec3.y = Screen.height - vec3.y;
			}
			if (vec3.x < 0 || 
			    vec3.x > Screen.width || 
			    vec3.y < 0 || 
			    vec3.y > Screen.height ||
			    vec3.z < 0)
			{
				//off-screen indicator
				this.indicatorRectTransform.gameObject.SetActive(false);
				this.directionArrowTransform.gameObject.SetActive(true);

				var origin = new Vector2(Screen.width / 2f, Screen.height / 2f);
				// Find the angle from where the player is to the object
				var heading = new Vector2(vec3.x, vec3.y) - origin;

				// The ring is 75% of half the screen in each direction; on 1920x1080 the origin is
				// (960,540) and the bounds are (720,405).
				var bounds = new Vector2(Screen.width / 2f, Screen.height / 2f);
				bounds *= 0.75f;

				// 'Normalizing' the bounds removes the rectangular shape in favor of diamond
				float rectRatio = Mathf.Abs((float) Screen.width / Screen.height);
				float hdgRatio = Mathf.Abs(heading.x / heading.y);
				var ringEdge = heading;
			    
				// A heading steeper than the screen's aspect ratio lands on a side edge, otherwise
				// on the top or bottom edge. E.g. heading (1000,100) has ratio 10 ≥ 1.78, so
				// ringEdge = (720,72); heading (100,-1000) has ratio 0.1, so ringEdge =
				// (40.5,-405).
				if (hdgRatio >= rectRatio)  // Angle of line
				{
					ringEdge.x = bounds.x * Mathf.Sign(heading.x);
					ringEdge.y = bounds.x / hdgRatio * Mathf.Sign(heading.y);
				}
				else // Normal bearing projection
				{ 
					ringEdge.y = bounds.y * Mathf.Sign(heading.y);
					ringEdge.x = hdgRatio * bounds.y * Mathf.Sign(heading.x);
				}

				var pos = ringEdge + origin;
				
				// The angle is 0 when ringEdge points straight up and turns the arrow's local up
				// toward the target; (720,72) gives about -84 degrees.
				var angle = Mathf.Atan2(-ringEdge.x, ringEdge.y) * Mathf.Rad2Deg;
				this.directionArrowTransform.SetPositionAndRotation(new Vector3(pos.x, pos.y, 0), Quaternion.Euler(0, 0, angle));
				
				//arrow background animation
				float t = Mathf.InverseLerp(0, this.directionArrowBackgroundAnimationDuration, Time.unscaledTime % this.directionArrowBackgroundAnimationDuration);
				// t above is a sawtooth that runs from 0 to 1 once per duration. Alpha is scaled
				// by the curve at t, and size grows from the initial size to (1 + percent) times
				// it, e.g. percent 0.5 at t 0.5 gives 1.25 times.
				var bgColor = this.directionArrowBackgroundBaseColor;
				bgColor.a *= this.directionArrowBackgroundAnimation.Evaluate(t);
				this.directionArrowBackground.color = bgColor;
				this.directionArrowBackgroundTransform.sizeDelta = Vector2.one * (this.directionArrowBackgroundInitialSize * (1f + t * this.directionArrowBackgroundSizeDeltaPercent));
			}
			else
			{
				this.indicatorRectTransform.gameObject.SetActive(true);
				this.directionArrowTransform.gameObject.SetActive(false);
				
				vec3.z /= 100;
				this.indicatorRectTransform.position = vec3;

				// t is a sine in [-1,1] over each duration, so the size swings between the initial
				// size (t = -1) and (1 + percent) times it (t = 1); percent 0.2 gives 1.0 to 1.2
				// times.
				float t = Mathf.Sin(Mathf.InverseLerp(0, this.indicatorImageAnimationDuration, Time.unscaledTime % this.indicatorImageAnimationDuration) * Mathf.PI * 2);
				this.indicatorImageRectTransform.sizeDelta = Vector2.one * (this.indicatorImageInitialSize * (1f + this.indicatorImageSizeDeltaPercent * 0.5f + t * this.indicatorImageSizeDeltaPercent * 0.5f));
			}
		}

		//we need to store this because we remove the ping from NetworkState
		public void setNetworkState(NetworkState networkState)
		{
			// Must be called before the fade can start or the object is destroyed, since both of
			// those paths call networkState.removeCursorPing.
			this.networkState = networkState;
			this.setColor(networkState.color);
			this.setName(networkState.playerName);
		}

		private void setColor(Color color)
		{
			this.color = color;
			this.pingIcon.color = color;
			this.directionArrow.color = color;
			this.nameText.color = color;
		}

		private void setName(string name)
		{
			this.nameText.text = name;
		}

		public void setWorldPosition(Vector3 worldPosition)
		{
			this.worldPosition = worldPosition;
		}

		/// <summary>
		/// The ping is removed from the network state when the fade starts, not when it ends; any
		/// later call returns at once.
		/// </summary>
		public void animateFadeOut()
		{
			if (fadingOut)
				return;
			
			fadingOut = true;
			networkState.removeCursorPing(this);
			StartCoroutine(fadeOut());

		}
		float remainingLifetime;

		/// <summary>
		/// Each step yields before advancing time, so the first alpha applied is already past time
		/// 0. After the loop every group is forced to alpha 0, whatever value the curve ends at,
		/// and then the detached marker, the arrow and this object are destroyed.
		/// </summary>
		private IEnumerator fadeOut()
		{
			float time = 0;
			while (time <= fadeOutDuration)
			{
				yield return null;
				time += Time.unscaledDeltaTime;

				float t = Mathf.Clamp01(Mathf.InverseLerp(0f, fadeOutDuration, time));
				float newAlpha = fadeOutCurve.Evaluate(t);
				foreach (var canvasGroup in this.canvasGroups)
				{
					canvasGroup.alpha = newAlpha;
				}
			}
			foreach (var canvasGroup in this.canvasGroups)
			{
				canvasGroup.alpha = 0;
			}

			if (this.indicatorRectTransform != null)
			{
				Destroy(this.indicatorRectTransform.gameObject);
			}
			if (this.directionArrowTransform != null)
			{
				Destroy(this.directionArrowTransform.gameObject);
			}
			Destroy(this.gameObject);
		}
	}
}
